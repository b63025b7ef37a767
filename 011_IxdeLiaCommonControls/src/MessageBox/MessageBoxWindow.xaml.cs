using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using IxdeLia.Wpf.Common.Helpers;
using IxdeLia.Wpf.CustomControls;

namespace IxdeLia.CommonControls.MessageBox
{
    /// <summary>
    /// Implementation of a message box that allows custom title, header and buttons (from 0 to n and not only 2 as in <see cref="System.Windows.MessageBox"/>).
    /// </summary>
    [SuppressMessage("Style", "IDE0090:Use 'new(...)'", Justification = "Do not update partial file")]
    public partial class MessageBoxWindow : IxdeLiaDialog
    {
        /// <summary>
        /// Holds the default MessageBoxButtonType, Ok, if the window closes without a button press.
        /// </summary>
        public MessageBoxButtonType Result { get; set; }

        public MessageBoxWindow(MessageBoxWindowViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
            // The window sets the view model's command itself, so a view model passed to a second
            // window has its command replaced.
            viewModel.ButtonPressedCommand = new RelayCommand<MessageBoxButtonViewModel>(this.ViewModel_ButtonPressed);
        }

        private void ViewModel_ButtonPressed(MessageBoxButtonViewModel vm)
        {
            ExceptionWrapper.Wrap(() =>
            {
                // Result is set before Close so that it can be read once ShowDialog returns.
                this.Result = vm.ButtonType;
                this.Close();
            }, nameof(ViewModel_ButtonPressed));
        }
    }
}
