/*
 * Import-time version of the retention dialog. It offers only Temporary and Permanent, shows a
 * sub-header built from the number of documents being imported, and holds a flag for applying the
 * choice to future documents. The base constructor starts at Temporary with no date, so Confirm
 * stays disabled until a date is chosen.
 */
using System.Collections.Generic;
using IxdeLia.Domain.Enums;
using CylaNix.UI.Properties;

namespace CylaNix.UI.DocumentRetention.ViewModels
{

    public class SpecifyRetentionDialogViewModel : EditRetentionDialogViewModel
    {
        /// <summary>
        /// Overrides the base list so Mixed cannot be selected during import.
        /// </summary>
        public override KeyValuePair<RetentionType, string>[] RetentionTypes { get; } = [
            new KeyValuePair<RetentionType, string>(RetentionType.Temporary, "Temporary"),
            new KeyValuePair<RetentionType, string>(RetentionType.Permanent, "Permanent"),
        ];
        private bool applyToFutureDocuments;
        /// <summary>
        /// This flag is only stored and notified here; the caller reads it after confirmation.
        /// </summary>
        public bool ApplyToFutureDocuments
        {
            get => applyToFutureDocuments;
            set => SetProperty(ref applyToFutureDocuments, value);
        }
        private string subHeaderText;
        public string SubHeaderText
        {
            get => subHeaderText;
            set =>SetProperty(ref subHeaderText, value);
        } 
        /// <summary>
        /// Uses the parameterless base constructor, so SelectedDocuments stays null: confirming marks
        /// the dialog as confirmed and the caller reads SelectedRetentionType and ArchiveDate.
        /// </summary>
        public SpecifyRetentionDialogViewModel(int importingCount)
        {
            // Formats importingCount into the sub-header resource text.
            SubHeaderText = string.Format(Resources.SpecifyRetentionDialog_SubHeader, importingCount);
        }
    }
}
