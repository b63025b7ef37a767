using CommunityToolkit.Mvvm.ComponentModel;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// Holds the view model the window currently shows.
    /// </summary>
    public class NavigationStorage : ObservableObject
    {
        private ObservableObject currentViewModel;

        public ObservableObject CurrentViewModel
        {
            get => currentViewModel;

            set => SetProperty(ref currentViewModel, value);
        }
    }
}
