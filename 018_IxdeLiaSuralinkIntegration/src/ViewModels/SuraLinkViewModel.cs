/*
 * Shell view model for the SuraLink window that exposes its title and the view model currently
 * held by NavigationStorage. Change notifications from NavigationStorage are re-raised as
 * CurrentViewModel changes so bindings follow navigation. When the window closes, the result
 * stored in AppContext is sent through SuralinkIntegration.SendResult.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.Views;
using System.ComponentModel;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    /// <summary>
    /// Represents the view model for the SuraLink window.
    /// </summary>
    public class SuraLinkViewModel : ObservableObject, ISuraLinkViewModel
    {
        private readonly NavigationStorage navigationStorage;
        private readonly AppContext appContext;
        private string windowTitle;
        public string WindowTitle
        {
            get
            {
                return windowTitle;
            }

            set
            {
                SetProperty(ref windowTitle, value);
            }
        }

        /// <summary>
        /// Reads straight from NavigationStorage and keeps no copy of its own, so it is only as
        /// current as the storage.
        /// </summary>
        public ObservableObject CurrentViewModel => navigationStorage.CurrentViewModel;

        public SuraLinkViewModel(SuraLinkWindow window, NavigationStorage navigationStorage, AppContext appContext)
        {
            this.navigationStorage = navigationStorage;
            this.appContext = appContext;

            // Every property change on the storage re-raises CurrentViewModel, because the
            // property name is not checked.
            this.navigationStorage.PropertyChanged += OnCurrentViewModelChanged;
            window.Closing += OnWindowClosing;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Sends whatever ResultEventArgs holds at close time. The closing event is not
            // cancelled here.
            SuralinkIntegration.SendResult(appContext.ResultEventArgs);
        }

        private void OnCurrentViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CurrentViewModel));
        }
    }
}
