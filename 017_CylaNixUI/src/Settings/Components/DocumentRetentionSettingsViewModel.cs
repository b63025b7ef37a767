/*
 * Adapts the retention dialog's view model for the settings page, passing 0 to the base. It
 * re-raises changes to the confirm-enabled state or the apply-to-future flag as ValidationChanged.
 */
using System;
using System.ComponentModel;
using CylaNix.UI.DocumentRetention.ViewModels;

namespace CylaNix.UI.Settings.Components
{
    public class DocumentRetentionSettingsViewModel : SpecifyRetentionDialogViewModel
    {
        public event EventHandler ValidationChanged;
        public DocumentRetentionSettingsViewModel() : base(0)
        {
            PropertyChanged += UpdateValidation;
        }

        private void UpdateValidation(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsConfirmButtonEnabled) || e.PropertyName == nameof(ApplyToFutureDocuments))
            {
                ValidationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Valid when the retention choice can be confirmed, or when confirmation is not needed
        /// because nothing applies to future documents.
        /// </summary>
        public bool IsValid => IsConfirmButtonEnabled || !ApplyToFutureDocuments;
    }
}
