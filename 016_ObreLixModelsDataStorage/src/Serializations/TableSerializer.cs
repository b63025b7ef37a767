/*
 * Turns a page-keyed dictionary of tables into a flat list of serialisable tables and back again.
 * Serialize walks every page and table, tags each copy with its page key, and converts cells by
 * their runtime type. Deserialize regroups the list by page number and rebuilds typed cells from
 * each tag. While rebuilding, every index value's IndexedLocation is pointed at the document
 * passed in, so restored data refers to that document.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using System;
using System.Collections.Generic;

namespace ObreLix.Models.DataStorage.Serializations
{
    public static class TableSerializer
    {
        /// <summary>
        /// Each table becomes one list entry, so {3: [a, b], 5: [c]} yields three entries with page
        /// numbers 3, 3 and 5. An empty dictionary gives an empty list.
        /// </summary>
        public static List<SerializableTable> Serialize(Dictionary<int, List<Table>> tables)
        {
            var result = new List<SerializableTable>();
            foreach (var kv in tables)
            {
                foreach (var table in kv.Value)
                {
                    // The page comes from the dictionary key, while each cell keeps its own page
                    // number from the source cell.
                    var serializableTable = new SerializableTable
                    {
                        PageNumber = kv.Key
                    };
                    table.Cells.ForEach(cell =>
                    {
                        serializableTable.Cells.Add(CreateSerializableTableCell(cell));
                    });
                    result.Add(serializableTable);
                }
            }
            return result;
        }

        /// <summary>
        /// Entries with page numbers 3, 3 and 5 regroup into {3: [first, second], 5: [third]},
        /// keeping list order within each page.
        /// </summary>
        public static Dictionary<int, List<Table>> Deserialize(List<SerializableTable> serializableTables, IPribevioDocument document)
        {
            Dictionary<int, List<Table>> result = new Dictionary<int, List<Table>>();
            foreach (SerializableTable serializableTable in serializableTables)
            {
                // Creates the page's list the first time the page appears, so later entries for
                // that page append to it.
                if(!result.ContainsKey(serializableTable.PageNumber))
                    result.Add(serializableTable.PageNumber, new List<Table>());

                var tableCells = new List<TableCell>();
                foreach (SerializableTableCell serializableTableCell in serializableTable.Cells)
                {
                    tableCells.Add(CreateTableCell(serializableTableCell, document));
                }

                var table = new Table(tableCells, serializableTable.PageNumber);
                result[serializableTable.PageNumber].Add(table);
            }
            return result;
        }

        /// <summary>
        /// Copies position first, then sets the tag and data from the first case that matches the
        /// cell's runtime type. A cell matching no case keeps the default String tag and has no
        /// data.
        /// </summary>
        private static SerializableTableCell CreateSerializableTableCell(TableCell cell)
        {
            var serializedCell = new SerializableTableCell()
            {
                PageNumber = cell.PageNumber,
                Row = cell.Row,
                Column = cell.Column
            };
            switch (cell)
            {
                case TableCell<string> stringCell:
                    serializedCell.TableCellType = TableCellType.String;
                    serializedCell.StringData = stringCell.GetData();
                    break;
                case AmountCell amountCell:
                    serializedCell.TableCellType = TableCellType.Amount;
                    // An amount cell carries a single value, not a list.
                    serializedCell.AmountData = amountCell.Data;
                    break;
                case TableCell<DateTime> dateTimeCell:
                    serializedCell.TableCellType = TableCellType.DateTime;
                    serializedCell.DateTimeData = dateTimeCell.GetData();
                    break;
                case TableCell<bool> boolCell:
                    serializedCell.TableCellType = TableCellType.Bool;
                    serializedCell.BoolData = boolCell.GetData();
                    break;
            }
            return serializedCell;
        }

        /// <summary>
        /// Chooses the concrete cell type from the tag and sets the document on each value's
        /// location, changing the serialisable objects in place.
        /// </summary>
        private static TableCell CreateTableCell(SerializableTableCell serializableTableCell, IPribevioDocument document)
        {
            switch (serializableTableCell.TableCellType)
            {
                case TableCellType.String:
                    var stringCell = new TableCell<string>()
                    {
                        Column = serializableTableCell.Column,
                        PageNumber = serializableTableCell.PageNumber,
                        Row = serializableTableCell.Row,
                    };
                    serializableTableCell.StringData.ForEach(d => d.IndexedLocation.Document = document);
                    stringCell.AddData(serializableTableCell.StringData);                    
                    return stringCell;
                case TableCellType.Amount:
                    serializableTableCell.AmountData.IndexedLocation.Document = document;
                    var amountCell = new AmountCell()
                    {
                        PageNumber = serializableTableCell.PageNumber,
                        Row = serializableTableCell.Row,
                        Column = serializableTableCell.Column,
                        Data = serializableTableCell.AmountData
                    };
                    return amountCell;
                case TableCellType.DateTime:
                    serializableTableCell.DateTimeData.ForEach(d => d.IndexedLocation.Document = document);
                    var dateTimeCell = new TableCell<DateTime>()
                    {
                        Column = serializableTableCell.Column,
                        PageNumber = serializableTableCell.PageNumber,
                        Row = serializableTableCell.Row,
                    };
                    dateTimeCell.AddData(serializableTableCell.DateTimeData);
                    return dateTimeCell;
                case TableCellType.Bool:
                    serializableTableCell.BoolData.ForEach(d => d.IndexedLocation.Document = document);
                    var boolCell = new TableCell<bool>()
                    {
                        Column = serializableTableCell.Column,
                        PageNumber = serializableTableCell.PageNumber,
                        Row = serializableTableCell.Row,
                    };
                    boolCell.AddData(serializableTableCell.BoolData);
                    return boolCell;
            }
            // A tag outside the four values, such as (TableCellType)7, yields an empty string cell
            // whose page, row and column stay at their defaults.
            return new TableCell<string>();
        }
    }
}
