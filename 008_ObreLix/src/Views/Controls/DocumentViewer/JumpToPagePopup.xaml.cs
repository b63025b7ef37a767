/*
 * Popup that either just closes or runs the JumpToPagePopupViewModel's ScrollToPage command with
 * its PageNumber and then closes. Both handlers take mouse-button events.
 */
using IxdeLia.Wpf.CustomControls;
using ObreLix.ViewModels.Controls;
using System.Windows;
using System.Windows.Input;

namespace ObreLix.Views.Controls.DocumentViewer
{
    /// <summary>
    /// Interaction logic for JumpToPagePopup.xaml
    /// </summary>
    public partial class JumpToPagePopup : IxdeLiaPopup
    {
        public JumpToPagePopup()
        {
            InitializeComponent();
        }
        private void CloseWindow(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
        }

        private void JumpToPage_Click(object sender, MouseButtonEventArgs e)
        {
            // If the DataContext is some other type, no command runs, but the popup still closes.
            var pageNumber = (this.DataContext as JumpToPagePopupViewModel)?.PageNumber;
            (this.DataContext as JumpToPagePopupViewModel)?.ScrollToPage.Execute(pageNumber);
            IsOpen = false;
        }
    }
}
