using System;
using QualeZo.Resources;
using QualeZo.Utils;
using MessagePack;

namespace QualeZo.DocumentMatching
{
    /// <summary>
    /// Row defaults to 1 and Column to null, so a parameterless instance has no address until
    /// Column is set.
    /// </summary>
    public class CellLocation : ICloneable
    {
        public string Column { get; set; }
        public int Row { get; set; } = 1;

        /// <summary>
        /// Returns the address for the cell location without the sheet name.
        /// </summary>
        public string Address => GetAddress();

        public CellLocation() { }

        public CellLocation(string column, int row)
        {
            if (string.IsNullOrEmpty(column))
            {
                throw new ArgumentNullException(nameof(column));
            }

            if (row < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(row), row, "Row must be a positive integer, higher than 0");
            }

            Column = column;
            Row = row;
        }

        public CellLocation(CellLocation other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Column = other.Column;
            Row = other.Row;
        }

        /// <summary>
        /// Increments the column letters like a base-26 odometer: Z becomes AA and AZ becomes BA.
        /// Letters are assumed to be upper case A to Z.
        /// </summary>
        public CellLocation ShiftRight(int n = 1)
        {
            if (string.IsNullOrEmpty(Column))
            {
                // With no column there is nothing to shift, so an unchanged copy is returned.
                return new CellLocation(this);
            }

            var newColumn = Column;
            for (int i = 0; i < n; i++)
            {
                for (int j = newColumn.Length - 1; j >= 0; --j)
                {
                    if (newColumn[j] == 'Z')
                    {
                        newColumn = newColumn.Remove(j, 1).Insert(j, "A");

                        // Every letter was Z and has turned into A, so a new leading letter is
                        // added: ZZ becomes AAA.
                        if (j == 0)
                        {
                            newColumn = "A" + newColumn;
                        }
                    }
                    else
                    {
                        newColumn = newColumn.Remove(j, 1)
                            .Insert(j, ((char)(newColumn[j] + 1)).ToString());
                        break;
                    }
                }
            }

            // The constructor rejects a Row below 1, so shifting a location whose row was set
            // below 1 throws.
            return new CellLocation(newColumn, Row);
        }

        /// <summary>
        /// Constructs and returns the address for the cell location in A1 notation.
        /// </summary>
        /// <param name="sheetName">Name of the worksheet</param>
        /// <returns>Constructed address</returns>
        public string GetAddress(string sheetName = null)
        {
            // An incomplete location gives null rather than a partial address such as "5".
            if (string.IsNullOrEmpty(Column) || Row < 1)
            {
                return null;
            }

            return string.IsNullOrEmpty(sheetName) ? $"{Column}{Row}" : $"{sheetName}!{Column}{Row}";
        }

        /// <summary>
        /// Sets the row and cell properties from an A1 notation addresses. Addresses can potentially include a sheet name.
        /// </summary>
        /// <param name="address">Address in A1 notation</param>
        public void SetFromAddress(string address)
        {
            var (sheet, column, row) = ExcelUtils.ParseAddressParts(address);

            // When parsing yields no column, both fields stay unchanged instead of being partly
            // overwritten.
            if (string.IsNullOrEmpty(column))
            {
                return;
            }

            Column = column;
            Row = row;
        }

        /// <summary>
        /// Determines whether this cell location is valid.
        /// </summary>
        /// <returns>True of it is valid, false otherwise</returns>
        public bool IsValid()
        {
            return ExcelUtils.IsValidAddress(GetAddress());
        }

        public bool IsNoOutput()
        {
            // A reserved column value marks a parameter whose output is not written.
            if (Column == CoreResources.CellLocationNoOutput)
                return true;

            return false;
        }

        /// <summary>
        /// Shallow copy; enough because both fields are immutable values.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
