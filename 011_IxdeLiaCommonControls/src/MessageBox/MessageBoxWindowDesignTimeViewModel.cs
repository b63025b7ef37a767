/*
 * Supplies fixed sample values with the same property names as MessageBoxWindowViewModel, so the
 * message box window has content to show at design time.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace IxdeLia.CommonControls.MessageBox
{
    /// <summary>
    /// Add windows design time support
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0017:Simplify object initialization", Justification = "Do not update partial file")]
    public class MessageBoxWindowDesignTimeViewModel
    {
        public ICommand ButtonPressedCommand { get; } = null;
        public MessageBoxImage Image { get; } = MessageBoxImage.Asterisk;
        public string Message { get; } = "This is a message";
        public string Header { get; } = "This is a header";
        public string Title { get; } = "This is a title";

        /// <summary>
        /// The single Ok button has isCancel false, isDefault true and isDelete false, so it stands
        /// as the Enter button.
        /// </summary>
        public ObservableCollection<MessageBoxButtonViewModel> Buttons { get; } = new ObservableCollection<MessageBoxButtonViewModel>()
        {
            new MessageBoxButtonViewModel(MessageBoxButtonType.Ok, "Ok", false, true, false)
        };
    }
}
