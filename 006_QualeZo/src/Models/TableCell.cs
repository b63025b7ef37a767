/*
 * A table cell records its position in the table and the boxes of the values read into it. The
 * generic cell recomputes its rectangle from all its values each time data is added. The base
 * class supplies equality, hashing and the rectangle for IConvertableToRectangleF.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Interfaces;

namespace QualeZo.Models {
    public class TableCell<T> : TableCell {
        private readonly List<IndexValue<T>> data = [];
        
        public override bool IsEmpty => data.Count == 0;

        /// <summary>
        /// Rectangle becomes the union of every stored value's box, not just the box of the value
        /// being added.
        /// </summary>
        public void AddData(IndexValue<T> data) {
            this.data.Add(data);
            Rectangle = CalculateCellRectangle(this.data);
        }

        public void AddData(List<IndexValue<T>> data) {
            this.data.AddRange(data);
            Rectangle = CalculateCellRectangle(this.data);
        }

        /// <summary>
        /// Returns the internal list itself, so changes made through it do not update Rectangle.
        /// </summary>
        public List<IndexValue<T>> GetData() {
            return data;
        }

        /// <summary>
        /// Copies the position fields and adds the values into a new list, then rebuilds Rectangle
        /// from them. Copying an empty cell therefore gives a default Rectangle.
        /// </summary>
        public TableCell<T> Copy() {
            var newCell = new TableCell<T> {
                Table = Table,
                PageNumber = PageNumber,
                Row = Row,
                Column = Column
            };

            newCell.AddData(data);
            return newCell;
        }

        private RectangleF CalculateCellRectangle(List<IndexValue<T>> data) {
            // Aggregate without a seed throws on an empty list, so an empty list keeps the
            // current rectangle.
            return data.Count == 0 ? Rectangle : data.Select(iv => iv.ToRectangleF()).Aggregate(RectangleF.Union);
        }
    }

    public abstract class TableCell : IConvertableToRectangleF {
        public Table? Table { get; set; }
        public abstract bool IsEmpty { get; }
        public int Row { get; set; }
        public int Column { get; set; }
        public RectangleF Rectangle { get; set; }
        public int PageNumber { get; set; }

        protected TableCell() {
        }

        /// <summary>
        /// The new cell has Row and Column 0 and no Table, and its Rectangle is the single value's
        /// box.
        /// </summary>
        public static TableCell<T> Create<T>(IndexValue<T> indexValue) {
            var cell = new TableCell<T>();
            cell.AddData(indexValue);
            return cell;
        }

        public override bool Equals(object? obj) {
            return Equals(obj as TableCell);
        }

        /// <summary>
        /// Two cells are equal when their Row, Column and Rectangle match; Table, PageNumber and
        /// content are not compared.
        /// </summary>
        private bool Equals(TableCell? other) {
            return other is not null &&
                   Row.Equals(other.Row) &&
                   Column.Equals(other.Column) &&
                   Rectangle.Equals(other.Rectangle);
        }

        public RectangleF ToRectangleF() {
            return Rectangle;
        }

        public override int GetHashCode() {
            var hashCode = -1729973664;
            hashCode = hashCode * -1521134295 + EqualityComparer<Table?>.Default.GetHashCode(Table);
            hashCode = hashCode * -1521134295 + Row.GetHashCode();
            hashCode = hashCode * -1521134295 + Column.GetHashCode();
            hashCode = hashCode * -1521134295 + Rectangle.GetHashCode();
            hashCode = hashCode * -1521134295 + IsEmpty.GetHashCode();
            hashCode = hashCode * -1521134295 + PageNumber.GetHashCode();
            return hashCode;
        }
    }
}
