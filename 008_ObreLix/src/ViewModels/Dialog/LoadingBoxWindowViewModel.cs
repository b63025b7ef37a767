/*
 * Backs a loading window that shows a message and, when IsCancellable is set, offers a cancel
 * button. Cancelling runs the caller's CancelAction and then asks the window service to close the
 * window belonging to this view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.Interfaces;
using System;
using System.Windows.Input;

namespace ObreLix.ViewModels.Dialog
{
    public class LoadingBoxWindowViewModel : ObservableObject
    {
        private readonly IWindowService windowService;
        public string Message { get; set; }
        public bool IsCancellable { get; set; }
        public Action CancelAction { get; set; }

        public ICommand CancelButtonClick
        {
            get
            {
                return
                new RelayCommand<IClosable>(window =>
                {
                    // The callback runs before the close; if no CancelAction was set, cancel only
                    // closes the window.
                    this.CancelAction?.Invoke();
                    // The window is closed through the service by view model, so the IClosable
                    // command parameter is not used.
                    windowService.Close(this);
                });
            }
        }

        public LoadingBoxWindowViewModel(string message, bool isCancellable, IWindowService _windowService)
        {
            this.windowService = _windowService;
            this.Message = message;
            this.IsCancellable = isCancellable;
        }
    }
}
