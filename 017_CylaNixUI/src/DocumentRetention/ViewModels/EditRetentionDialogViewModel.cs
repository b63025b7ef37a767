using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using IxdeLia.Domain.Enums;
using QualeZo.Models;
using CylaNix.UI.Infrastructure;
using CylaNix.UI.Properties;
using CommunityToolkit.Mvvm.Input;

namespace CylaNix.UI.DocumentRetention.ViewModels
{
    /// <summary>
    /// Dialog state for setting one retention on a group of documents; Confirmed is set when the
    /// dialog is confirmed, and the documents, if any were given, are updated then.
    /// </summary>
    public class EditRetentionDialogViewModel : ObservableObject, IClosableViewModel
    {
        public List<Document> SelectedDocuments { get; }
        private RetentionType selectedRetentionType;
        public bool IsDateSelectionActive => SelectedRetentionType == RetentionType.Temporary;
        /// <summary>
        /// Permanent needs no date, Temporary needs one, and Mixed (or any other type) can never be
        /// confirmed.
        /// </summary>
        public bool IsConfirmButtonEnabled
        {
            get
            {
                return SelectedRetentionType switch
                {
                    RetentionType.Permanent => true,
                    RetentionType.Temporary => ArchiveDate.HasValue,
                    _ => false
                };
            }
        }
        public RetentionType SelectedRetentionType
        {
            get => selectedRetentionType;
            set
            {
                // The derived flags are raised by hand because they have no setters of their own
                // to notify the view.
                SetProperty(ref selectedRetentionType, value);
                OnPropertyChanged(nameof(IsDateSelectionActive));
                OnPropertyChanged(nameof(IsConfirmButtonEnabled));
            }
        }
        private DateTime? archiveDate;
        public DateTime? ArchiveDate
        {
            get => archiveDate;
            set
            {
                // Raised here so that picking or clearing a date re-enables or disables the
                // confirm button.
                SetProperty(ref archiveDate, value);
                OnPropertyChanged(nameof(IsConfirmButtonEnabled));
            }
        }
        private string datePickerPlaceholder;
        public string DatePickerPlaceholder
        {
            get => datePickerPlaceholder;
            set => SetProperty(ref datePickerPlaceholder, value);
        }
        public bool Confirmed { get; set; }

        public ICommand ConfirmCommand { get; }
        public ICommand CloseCommand { get; set; }
        /// <summary>
        /// Mixed is listed so a selection of documents with differing types can be shown, even
        /// though it cannot be confirmed.
        /// </summary>
        public virtual KeyValuePair<RetentionType, string>[] RetentionTypes { get; } = [
            new KeyValuePair<RetentionType, string>(RetentionType.Temporary, "Temporary"),
            new KeyValuePair<RetentionType, string>(RetentionType.Mixed, "Mixed"),
            new KeyValuePair<RetentionType, string>(RetentionType.Permanent, "Permanent"),
        ];

        public EditRetentionDialogViewModel()
        {
            SelectedRetentionType = RetentionType.Temporary;
            ArchiveDate = null;
            // CloseCommand is left unset here; the owner assigns it, and every call on it is
            // null-guarded.
            ConfirmCommand = new RelayCommand(ConfirmDialog);
            DatePickerPlaceholder = Resources.SpecifyRetentionDialog_Select_Date;
        }

        public EditRetentionDialogViewModel(List<Document> selectedDocuments) : this()
        {
            // Reset to the enum default before loading, so documents without any retention show
            // that value instead of Temporary.
            SelectedRetentionType = default;
            SelectedDocuments = selectedDocuments;
            LoadRetention();
        }

        private void LoadRetention()
        {
            // Deferred query, re-evaluated by each of the LINQ calls below.
            var documentsWithRetention = SelectedDocuments.Where(d => d.Retention != null);

            if (!documentsWithRetention.Any()) return; //Assumed the same as none of the documents have retention

            //Select only the retention of documents that have retention
            var retentionTypes = documentsWithRetention.Select(d => d.Retention.Type);
            var archiveDates = documentsWithRetention.Select(d => d.Retention.Date);

            //The retention type is only valid for all provided documents if all have the same retention type
            SelectedRetentionType = retentionTypes.Aggregate((a, b) => a == b ? a : RetentionType.Mixed);

            //The archive date is only valid for all provided documents if all have the same archive date
            ArchiveDate = archiveDates.Aggregate((a, b) => a == b ? a : null);

            // Only a multi-document selection gets the "mixed dates" placeholder; a single
            // Temporary document without a date keeps the default text.
            if(SelectedDocuments.Count() > 1) //If multiple documents are selected
            {
                if (SelectedRetentionType == RetentionType.Temporary && ArchiveDate == null)
                {
                    DatePickerPlaceholder = Resources.SpecifyRetentionDialog_Select_Date_Mixed;
                }
            }
        }
        /// <summary>
        /// Overwrites retention on every selected document with new objects that share one type and
        /// date; a dialog built without documents (at import) changes nothing, its caller reads the choice.
        /// </summary>
        private void SetRetention()
        {
            if (SelectedDocuments == null) return;
            foreach (Document document in SelectedDocuments)
            {
                document.Retention = new QualeZo.Models.Documents.Retention(SelectedRetentionType, ArchiveDate);
            }
        }

        private void ConfirmDialog()
        {
            SetRetention();
            Confirmed = true;

            // Closes whether or not anything was applied.
            CloseCommand?.Execute(null);
        }
    }
}
