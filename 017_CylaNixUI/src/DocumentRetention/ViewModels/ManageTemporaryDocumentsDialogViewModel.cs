/*
 * Lists documents whose retention is past its archive date so the user can act on them. The
 * constructor loads all base documents from storage and fills a checkbox list with the expired
 * ones. ShouldShow reports whether that list has items. Both commands close the dialog through
 * CloseCommand, which its owner assigns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using IxdeLia.Wpf.CustomControls.ListBoxes;
using IxdeLia.Wpf.CustomControls.ListBoxes.Models;
using QualeZo.Models;
using CylaNix.UI.Infrastructure;
using log4net;
using CommunityToolkit.Mvvm.Input;

namespace CylaNix.UI.DocumentRetention.ViewModels
{
    public class ManageTemporaryDocumentsDialogViewModel : ObservableObject, IClosableViewModel
    {
        private readonly IDocumentStorage documentStorage;
        private readonly ILog logger;
        public ICommand ManageDocumentsCommand { get; }
        public ICommand ExtendCommand { get; }
        public ICommand CloseCommand { get; set; }
        public CheckBoxListViewModel CheckBoxListViewModel { get; } = new(false, true);

        public ManageTemporaryDocumentsDialogViewModel(IDocumentStorage documentStorage, ILog logger)
        {
            this.logger = logger;
            this.documentStorage = documentStorage;
            ManageDocumentsCommand = new RelayCommand(ManageDocuments);
            ExtendCommand = new RelayCommand(Extend);
            // A document with no Retention set is not past any archive date.
            List<Document> documentsPastArchiveDate = documentStorage.GetAllBaseDocuments().Where(doc => doc.Retention?.IsPastArchiveDate() == true).ToList();
            PopulateDocuments(documentsPastArchiveDate);
        }

        /// <summary>
        /// Returns false when no document has expired, so a caller can skip opening the dialog.
        /// </summary>
        public bool ShouldShow()
        {
            return CheckBoxListViewModel.ContainsItems();
        }

        private void ManageDocuments()
        {
            MessageBox.Show("Manage Documents");
            // If the owner has not assigned CloseCommand, the dialog stays open.
            CloseCommand?.Execute(null);
        }

        private void Extend()
        {
            MessageBox.Show("Extend");
            CloseCommand?.Execute(null);
        }

        private void PopulateDocuments(List<Document> documentsPastArchiveDate)
        {
            // The list is cleared first, so a repeated call does not duplicate entries.
            CheckBoxListViewModel.Clear();
            foreach (Document document  in documentsPastArchiveDate)
            {
                // Each checkbox uses the document's FileName as its first argument and the built
                // label as its second.
                CheckBoxModel checkBoxModel = new CheckBoxModel(document.FileName, GetCheckBoxLabel(document), false, true);
                CheckBoxListViewModel.AddItem(checkBoxModel, logger, null);
            }
        }

        private string GetCheckBoxLabel(Document document)
        {
            // Documents without a retention date get the plain document string; otherwise the
            // archive date follows in parentheses, in the current culture's short date format.
            if (document.Retention?.Date == null) return document.DocumentString(150);
            return document.DocumentString(150) + $" ({document.Retention.Date.Value.ToShortDateString()})";
        }
    }
}
