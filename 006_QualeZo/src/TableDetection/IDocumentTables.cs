/*
 * Declares per-document table lists keyed by an int, with recalculation, grouping, group lookup by
 * table or by pages, and a percentage of pages with tables.
 */
using QualeZo.Models;
using System.Collections.Generic;

namespace QualeZo.TableDetection {
  public interface IDocumentTables  {
    Dictionary<int, List<Table>> Tables { get; }
    void RecalculateTables();
    void GroupTables();
    float GetPercentageOfPagesWithTables();
    List<Table> GetGroupFor(Table table);
    List<List<Table>> GetGroupsOnPages(int[] pages);
  }
}
