/*
 * Holds the fixed texts and target page for a popup that offers to jump to a page. The constructor
 * sets them once and they raise no change notification; ScrollToPage is assigned from outside.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.ViewModels.Controls
{
    public class JumpToPagePopupViewModel : ObservableObject
    {
        public RelayCommand<int> ScrollToPage { get; set; }
        public string Header { get; set; }
        public string Message { get; set; }
        public string ButtonText { get; set; }
        public int PageNumber { get; set; }

        public JumpToPagePopupViewModel(string header, string message, string buttonText, int pageNumber)
        {
            Header = header;
            Message = message;
            ButtonText = buttonText;
            PageNumber = pageNumber;
        }
    }
}
