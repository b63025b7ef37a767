/*
 * Serializer-friendly forms of extracted tables. Each SerializableTable keeps a page number and
 * its cells. Each cell keeps its page, row and column, a TableCellType tag, and the data member
 * matching that tag, while the others stay null.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models.Documents;
using QualeZo.Models;
using ObreLix.Models.DataStorage;
using System;
using System.Collections.Generic;

namespace ObreLix.Models.DataStorage.Serializations
{
    public class SerializableTable
    {
        public List<SerializableTableCell> Cells { get; set; } = new List<SerializableTableCell>();
        public int PageNumber { get; set; }
    }

    public class SerializableTableCell
    {
        public TableCellType TableCellType { get; set; }
        public List<IndexValue<string>> StringData { get; set; }
        /// <summary>
        /// Amounts hold one value; the other kinds hold lists.
        /// </summary>
        public IndexValue<decimal> AmountData { get; set; }
        public List<IndexValue<DateTime>> DateTimeData { get; set; }
        public List<IndexValue<bool>> BoolData { get; set; }
        public int PageNumber { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
    }

    public enum TableCellType
    {
        String,
        Amount,
        DateTime,
        Bool
    }
}
