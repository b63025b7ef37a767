/*
 * Holds one progress message for a progress window, with change notification so a bound label
 * follows updates to ProgressText.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreLix.ViewModels.Controls
{
    public class ProgressWindowViewModel : ObservableObject
    {
        private string progressText;

        public string ProgressText
        {
            get => progressText;
            set => SetProperty(ref progressText, value);
        }

        public ProgressWindowViewModel(string _progressText)
        {
            ProgressText = _progressText;
        }
    }
}
