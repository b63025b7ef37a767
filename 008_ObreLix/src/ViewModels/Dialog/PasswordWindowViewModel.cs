/*
 * Asks for the passwords of up to two encrypted PDF documents, named Cy and Py, and checks them
 * with the PDF encryption service. A document whose path is null or empty gets no label and is
 * skipped by validation. Apply clears both messages, checks each present document, and closes the
 * password window through the window service only when neither check failed. Cancel signals the
 * CancellationTokenSource given by the caller and then closes the window. The view model keeps the
 * entered passwords but never hands them on itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.Interfaces;
using ObreLix.Properties;
using ObreLix.Services.DocumentProcessing;
using System;
using System.Windows.Input;

namespace ObreLix.ViewModels.Dialog
{
    public class PasswordWindowViewModel : ObservableObject
    {
        private readonly IPdfEncryptionService pdfEncryptionService;
        private readonly IWindowService windowService;
        private readonly System.Threading.CancellationTokenSource cancellationTokenSource;

        private string cyDocumentLabel;
        private string cyDocumentPassword;
        private string pyDocumentLabel;
        private string pyDocumentPassword;

        private ICommand applyPassword;
        private ICommand cancel;
        /// <summary>
        /// Paths start empty so that OnApplyPassword can use emptiness to tell that a document is
        /// absent.
        /// </summary>
        private string cyDocumentPath = string.Empty;
        private string pyDocumentPath = string.Empty;

        public string CyDocumentLabel
        {
            get => cyDocumentLabel; set => SetProperty(ref cyDocumentLabel, value);
        }

        public virtual string CyDocumentPassword
        {
            get => cyDocumentPassword; set => SetProperty(ref cyDocumentPassword, value);
        }

        public string PyDocumentLabel
        {
            get => pyDocumentLabel; set => SetProperty(ref pyDocumentLabel, value);
        }

        public string PyDocumentPassword
        {
            get => pyDocumentPassword; set => SetProperty(ref pyDocumentPassword, value);
        }

        private string cyValidationMessage = string.Empty;

        public string CyValidationMessage
        {
            get => cyValidationMessage; set => SetProperty(ref cyValidationMessage, value);
        }

        private string pyValidationMessage = string.Empty;
        public string PyValidationMessage
        {
            get => pyValidationMessage; set => SetProperty(ref pyValidationMessage, value);
        }

        public ICommand ApplyPassword
        {
            get => applyPassword; set => SetProperty(ref applyPassword, value);
        }

        public ICommand Cancel
        {
            get => cancel; set => SetProperty(ref cancel, value);
        }

        public PasswordWindowViewModel(IPdfEncryptionService _pdfEncryptionService, IWindowService _windowService, string? _cyDocumentPath, string? _pyDocumentPath, System.Threading.CancellationTokenSource _cancellationTokenSource)
        {
            pdfEncryptionService = _pdfEncryptionService;
            windowService = _windowService;
            // Both commands are created once here and exposed through settable properties with
            // change notification.
            ApplyPassword = new RelayCommand(OnApplyPassword);
            Cancel = new RelayCommand(OnCancel);

            if (!String.IsNullOrEmpty(_cyDocumentPath))
            {
                cyDocumentPath = _cyDocumentPath;
                // The label shows only the file name, not the full path, inserted into the
                // resource format string.
                CyDocumentLabel = String.Format(Properties.Resources.PasswordWindow_CyPassword, System.IO.Path.GetFileName(_cyDocumentPath));
            }

            if (!String.IsNullOrEmpty(_pyDocumentPath))
            {
                pyDocumentPath = _pyDocumentPath;
                PyDocumentLabel = String.Format(Properties.Resources.PasswordWindow_PyPassword, System.IO.Path.GetFileName(_pyDocumentPath));
            }

            // Kept so cancel can signal the caller's token. Apply never touches it, and OnCancel
            // tolerates null.
            cancellationTokenSource = _cancellationTokenSource;
        }

        private void OnApplyPassword()
        {
            // Clearing first means a retry after a wrong password starts without stale messages.
            CyValidationMessage = string.Empty;
            PyValidationMessage = string.Empty;

            if (!String.IsNullOrEmpty(cyDocumentPath))
            {
                // An empty password is rejected at once without calling the service; otherwise the
                // service decides whether the password opens the file.
                if (String.IsNullOrEmpty(CyDocumentPassword) || !pdfEncryptionService.IsPasswordCorrect(cyDocumentPath, CyDocumentPassword))
                {
                    CyValidationMessage = Properties.Resources.PasswordWindow_IncorrectPassword;
                }
            }

            if (!String.IsNullOrEmpty(pyDocumentPath))
            {
                if (String.IsNullOrEmpty(PyDocumentPassword) || !pdfEncryptionService.IsPasswordCorrect(pyDocumentPath, PyDocumentPassword))
                {
                    PyValidationMessage = Properties.Resources.PasswordWindow_IncorrectPassword;
                }
            }

            // Both documents must pass: with a correct Cy password and a wrong Py password, only
            // PyValidationMessage is set and the window stays open.
            if (String.IsNullOrEmpty(CyValidationMessage) && String.IsNullOrEmpty(PyValidationMessage))
            {
                windowService.ClosePasswordWindow();
            }
        }

        private void OnCancel()
        {
            // The token is signalled before the window closes, so the code holding the token can
            // tell cancel apart from a successful apply.
            cancellationTokenSource?.Cancel();
            windowService.ClosePasswordWindow();
        }
    }
}
