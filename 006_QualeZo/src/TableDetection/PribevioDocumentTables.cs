/*
 * Finds tables on each page from indexed strings and amounts, stores them by page, and can link
 * tables on adjacent pages that have similar headers into groups. RecalculateTables fills Tables
 * and discards any old groups. GroupTables must run after it for grouping to take effect; until
 * then each table counts as its own group. GetGroupsOnPages walks the stored tables page by page,
 * top to bottom, and returns each group once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Services;

namespace QualeZo.TableDetection;

public class PribevioDocumentTables : IDocumentTables
{
    /// <summary>
    /// Maps a page number to the tables detected on it; pages without tables have no entry.
    /// </summary>
    public Dictionary<int, List<Table>> Tables { get; private set; } = new();
    private readonly IndexForPage<string>[] documentStrings;
    private readonly IndexForPage<decimal>[] documentAmounts;
    private readonly ITableAnalysisService tableAnalysisService;
    private readonly TableHeaderDetectionService headerDetectionService;
    /// <summary>
    /// Null until GroupTables runs, and reset to null by every RecalculateTables call; GetGroupFor
    /// reads it to choose between stored groups and single-table groups.
    /// </summary>
    private List<List<Table>> groups;

    public PribevioDocumentTables(
        IndexForPage<string>[] documentStrings,
        IndexForPage<decimal>[] documentAmounts,
        ITableAnalysisService tableAnalysisService,
        TableHeaderDetectionService headerDetectionService
    )
    {
        this.documentStrings = documentStrings;
        this.documentAmounts = documentAmounts;
        this.tableAnalysisService = tableAnalysisService;
        this.headerDetectionService = headerDetectionService;
    }

    /// <summary>
    /// Recalculates the tables that are found on the pages.
    /// </summary>
    public void RecalculateTables()
    {
        var tables = tableAnalysisService.FindTables(documentAmounts, documentStrings);

        Tables.Clear();
        // Dropping the groups here stops groups built from an earlier set of tables from being
        // returned for the new ones.
        this.groups = null;

        foreach (var table in tables)
        {
            // PageNumber indexes documentStrings directly, so it must be a valid index into that
            // array.
            tableAnalysisService.EnrichTableWithHeadersAndLabels(
                table,
                this.documentStrings[table.PageNumber],
                false
            );

            // Tables are cleared before each run, so each page's tables are listed once.
            if (Tables.ContainsKey(table.PageNumber))
                Tables[table.PageNumber].Add(table);
            else
                Tables.Add(table.PageNumber, new List<Table> { table });
        }
    }

    /// <summary>
    /// Groups all tables that belong to the same group.
    /// </summary>
    public void GroupTables()
    {
        var tables = this.Tables
            .SelectMany(pageTables => pageTables.Value)
            .ToList();
        
        // Each table is tested against the groups with BelongToSameGroup, whose header comparison
        // draws on every table in Tables.
        this.groups = ListExtensions.GroupIntoLists(
            tables,
            this.BelongToSameGroup
        );
    }

    /// <summary>
    /// Returns the percentage of pages that contains tables.
    /// </summary>
    public float GetPercentageOfPagesWithTables()
    {
        var pagesWitTables = this.Tables
            .SelectMany(pageTables => pageTables.Value)
            .DistinctBy(table => table.PageNumber)
            .Count();

        var totalPages = this.documentStrings.Length;
        // The result is a fraction, not scaled to 100: 3 pages with tables out of 12 gives 0.25.
        // With no pages, 0 / 0f yields NaN.
        return pagesWitTables / (float)totalPages;
    }

    public List<Table> GetGroupFor(Table table)
    {
        // Before grouping, a table forms a one-element group of its own.
        if (this.groups == null)
            return new List<Table> { table };

        var group = this.groups.FirstOrDefault(
            group => group.Contains(table)
        );
        
        return group;
    }

    /// <summary>
    /// Returns a list of groups on given pages. This makes sure that the tables
    /// are returned in order from top to bottom.
    /// </summary>
    public List<List<Table>> GetGroupsOnPages(int[] pages)
    {
        List<List<Table>> tablesOnPage = null;

        if (pages == null)
            tablesOnPage = this.Tables
                .Select(pageTables => pageTables.Value)
                .ToList();
        else
            tablesOnPage = this.Tables
                .Where(pageTables => pages.Contains(pageTables.Key))
                .Select(pageTables => pageTables.Value)
                .ToList();

        var orderedGroups = new List<List<Table>>();
        var retreivedTables = new List<Table>();
        
        foreach (var group in tablesOnPage)
        {
            // Top-to-bottom order holds only within a page; pages follow the dictionary's
            // enumeration order.
            foreach (var table in group.OrderBy(t => t.GetFullBounds().Top))
            {
                var foundGroup = GetGroupFor(table);

                // A group that spans pages is added when its first table is reached. For example,
                // a group with tables on pages 2 and 3 is added while scanning page 2 and skipped
                // on page 3.
                if (foundGroup.Any(t => retreivedTables.Contains(t)))
                    continue;
                
                orderedGroups.Add(foundGroup);
                retreivedTables.AddRange(foundGroup);
            }
        }
        
        return orderedGroups;
    }

    private bool BelongToSameGroup(
        Table table,
        IEnumerable<Table> tableGroup
    )
    {
        if (table == null || !tableGroup.Any())
            return false;

        // A table joins only if some group member is on the same or an adjacent page and its
        // headers match the group's first table.
        if (this.PagesWithinRange(table, tableGroup))
            if (this.headerDetectionService.HeadersAreSimilar(
                    table,
                    tableGroup.First(),
                    this.Tables
                        .SelectMany(t => t.Value)
                        .ToList()
                ))
            {
                return true;
            }

        return false;
    }
    
    private bool PagesWithinRange(Table newTable, IEnumerable<Table> tables)
        => tables.Any(t => Math.Abs(t.PageNumber - newTable.PageNumber) <= 1);
}
