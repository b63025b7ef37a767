/*
 * Extends the message box view model with an InputText property that raises change notification,
 * so the same dialog buttons and DialogResult come with a typed-in text.
 */
namespace ObreLix.ViewModels.Dialog
{
    public class MessageBoxTextWindowViewModel : MessageBoxWindowViewModel
    {
        private string inputText;

        public string InputText
        {
            get => inputText;
            set => SetProperty(ref inputText, value);
        }

        public MessageBoxTextWindowViewModel(string message, bool isInformationMessage)
            : base(message, isInformationMessage)
        {
        }
    }
}
