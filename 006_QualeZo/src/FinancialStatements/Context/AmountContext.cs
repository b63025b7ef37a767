using QualeZo.FinancialStatements.MathematicalAccuracy;
using QualeZo.Models;
using System.Collections.Generic;
using System;
using IxdeLia.Index.Processor.Models;

namespace QualeZo.FinancialStatements.Context
{
    public class AmountContext
    {
        public decimal Amount { get; }
        public AmountCell Cell { get; }
        public IndexedLocation Location { get; }

        /// <summary>
        /// Reference to a list of all amounts found in document that have the same amount
        /// </summary>
        public List<AmountContext> SameAmountContextGroup { get; set; }

        /// <summary>
        /// The table the amount was found in, if any. Otherwise null value
        /// </summary>
        /// <remarks>
        /// Tables are not used for consistency checks, but for certain GUI features (table screenshot, correction by adding component part)
        ///</remarks> 
        public Table Table { get; set; }

        /// <summary>
        /// The sum this amount is part of, if any
        /// </summary>
        public Sum PartOfSum { get; set; }

        /// <summary>
        /// The sum the amount is the total of, if any
        /// </summary>
        public Sum TotalOfSum { get; set; }

        /// <summary>
        /// Wether the amount is part of a sum
        /// </summary>
        public bool IsPart => PartOfSum != null;

        /// <summary>
        /// Wether the amount is the total of a sum
        /// </summary>
        public bool IsTotal => TotalOfSum != null;

        /// <summary>
        /// Wether the amount is either part or total of a sum
        /// </summary>
        public bool InSum => IsPart || IsTotal;

        /// <summary>
        /// Label of row/column of table the amount was found in
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Header text that applies to this amount. Not used for consistency checks, used for GUI features only
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Year this amount refers to
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Notes that this amount relates to. Several occurrences of the same amount can be related to different notes
        /// </summary>
        public int[] Notes { get; set; }

        /// <summary>
        /// Wether this amount itself is logged as a note
        /// </summary>
        public bool IsNote { get; set; }

        /// <summary>
        /// Wether this amount relates to any note
        /// </summary>
        public bool HasNotes => Notes != null && Notes.Length > 0;

        /// <summary>
        /// The cell and location are required and throw ArgumentNullException when null. The label
        /// and header may be null.
        /// </summary>
        public AmountContext(AmountCell cell, decimal amount, IndexedLocation location,
            string label = null, string header = null)
        {
            Cell = cell ?? throw new ArgumentNullException(nameof(cell));
            Amount = amount;
            Location = location ?? throw new ArgumentNullException(nameof(location));
            Label = label;
            Header = header;
        }
    }
}
