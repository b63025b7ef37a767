/*
 * Holds the content of a custom message box: buttons, title, header, message and icon, all fixed
 * at construction. MessageBoxWindow takes it as its DataContext and sets ButtonPressedCommand, so
 * a pressed button closes the window and its ButtonType becomes the result.
 */
#nullable disable

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxdeLia.CommonControls.MessageBox
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Do not update partial file")]
    public class MessageBoxWindowViewModel : ObservableObject
    {
        public ICommand ButtonPressedCommand { get; set; }
        public MessageBoxImage Image { get; }
        public string Message { get; }
        public string Header { get; }
        public string Title { get; }
        public ObservableCollection<MessageBoxButtonViewModel> Buttons { get; }

        public MessageBoxWindowViewModel(IEnumerable<MessageBoxButtonViewModel> buttons, string title, string header, string message, MessageBoxImage image = MessageBoxImage.None)
        {
            // Copies the given sequence into a new collection, so a null buttons argument makes
            // this constructor throw.
            this.Buttons = new ObservableCollection<MessageBoxButtonViewModel>(buttons);
            this.Message = message;
            this.Title = title;
            this.Header = header;
            this.Image = image;
        }
    }
}
