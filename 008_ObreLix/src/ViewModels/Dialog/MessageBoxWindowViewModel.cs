/*
 * Backs a two-button message box. Title comes from resources, while the caller supplies Message
 * and IsInformationMessage. Each button records Yes or No in DialogResult and closes the IClosable
 * passed as parameter, and the caller reads DialogResult afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.Interfaces;
using ObreLix.Properties;
using System.Windows;
using System.Windows.Input;

namespace ObreLix.ViewModels.Dialog
{
    public class MessageBoxWindowViewModel : ObservableObject
    {
        public string Title => Properties.Resources.Window_Title;

        public string Message { get; set; }

        public bool IsInformationMessage { get; set; }

        public string SecondaryButtonText { get; private set; }

        /// <summary>
        /// Plain property without change notification; it holds MessageBoxResult.None until a
        /// button sets it.
        /// </summary>
        public MessageBoxResult DialogResult { get; set; }

        public string? MessageTitle { get; set; } = string.Empty;

        public MessageBoxWindowViewModel(string message, bool isInformationMessage)
        {
            this.Message = message;
            this.IsInformationMessage = isInformationMessage;
            // The secondary button reads No by default and OK for information messages, yet in
            // both cases it records MessageBoxResult.No.
            this.SecondaryButtonText = Properties.Resources.DialogOptions_No;

            if (this.IsInformationMessage)
                this.SecondaryButtonText = Properties.Resources.DialogOptions_OK;
        }

        public ICommand PrimaryButtonClick
        {
            get
            {
                // A new command is created on every read; it writes DialogResult before closing so
                // the caller sees the result once the window closes.
                return new RelayCommand<IClosable>(window =>
                {
                    DialogResult = MessageBoxResult.Yes;
                    window.Close();
                });
            }
        }

        public ICommand SecondaryButtonClick
        {
            get
            {
                return new RelayCommand<IClosable>(window =>
                {
                    DialogResult = MessageBoxResult.No;
                    window.Close();
                });
            }
        }
    }
}
