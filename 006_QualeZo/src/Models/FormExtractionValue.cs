using System;
using System.Collections.Generic;
using QualeZo.Utils;

namespace QualeZo.Models
{
    /// <summary>
    /// One value found on a document, with the label shown for it and any anchors and date.
    /// </summary>
    public class FormExtractionValue
    {
        /// <summary>
        /// This contructor is used for value extraction that do not require anchors
        /// Example: Invoice number
        /// </summary>
        public FormExtractionValue(Snip value, string label)
        {
            Value = value;
            // Only this constructor reformats the label from camel case; the other keeps it as
            // given.
            Label = label.ConvertCamelCaseToSpaced();
        }
        
        /// <summary>
        /// This constructor is used for value extraction that date time objects
        /// Example: Invoice Date
        /// </summary>
        public FormExtractionValue(Snip value, List<Snip> anchors, DateTime? dateTime, string label)
        {
            Value = value;
            Anchors = anchors;
            DateTime = dateTime;
            Label = label;
        }

        public string Label { get; private set; }
        
        public Snip Value { get; }
        public List<Snip> Anchors { get; }

        public DateTime? DateTime { get; }

        /// <summary>
        /// A null or empty name is ignored, so the label is never blanked here.
        /// </summary>
        public void RenameLabel(string newLabel)
        {
            if (!string.IsNullOrEmpty(newLabel))
            {
                Label = newLabel;
            }
        }
    }
}
