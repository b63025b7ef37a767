/*
 * Holds the state of an error panel that the list screens fill in: header, message, visibility,
 * and retry and skip commands. Each value raises change notifications through SetProperty. Setting
 * SkipCommand also updates CanSkip, so a view can tell whether a skip action exists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    public class ErrorPresentingViewModel : ObservableObject
    {
        private string errorHeader;

        public string ErrorHeader
        {
            get => errorHeader;

            set => SetProperty(ref errorHeader, value);
        }

        private string errorMessage;

        public string ErrorMessage
        {
            get => errorMessage;

            set => SetProperty(ref errorMessage, value);
        }

        private bool isErrorMessageVisible;

        public bool IsErrorMessageVisible
        {
            get => isErrorMessageVisible;

            set => SetProperty(ref isErrorMessageVisible, value);
        }

        private IAsyncRelayCommand retryCommand;

        public IAsyncRelayCommand RetryCommand
        {
            get => retryCommand;

            set => SetProperty(ref retryCommand, value);
        }
        private IAsyncRelayCommand skipCommand;
        public IAsyncRelayCommand SkipCommand
        {
            get => skipCommand;

            set
            {
                // CanSkip is updated only on a real change. Both start out as null and false, so
                // the flag always matches whether a skip command is set.
                if (SetProperty(ref skipCommand, value))
                {
                    CanSkip = value != null;
                }
            }
        }

        private bool canSkip;

        public bool CanSkip
        {
            get => canSkip;

            set => SetProperty(ref canSkip, value);
        }
    }
}
