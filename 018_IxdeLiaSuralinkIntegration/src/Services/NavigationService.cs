using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using IxdeLia.SuralinkIntegration.Views;
using Microsoft.Extensions.DependencyInjection;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// Resolves the target view model from the container, shows it and lets it load its data.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly IServiceProvider serviceProvider;
        private readonly NavigationStorage navigationStorage;

        public NavigationService(IServiceProvider serviceProvider, NavigationStorage navigationStorage)
        {
            this.serviceProvider = serviceProvider;
            this.navigationStorage = navigationStorage;
        }

        public async Task Navigate<T>() where T : ObservableObject, IViewModel
        {
            // GetRequiredService throws when T is not registered. Whether a fresh view model comes
            // back depends on its registered lifetime.
            var viewModel = serviceProvider.GetRequiredService<T>();
            // Set as current before Display, so the view shows it while its data loads.
            navigationStorage.CurrentViewModel = viewModel;
            await viewModel.Display();
        }

        public void Close()
        {
            // Closes the window the container returns. This is the open window only when the
            // window is registered as a single instance.
            serviceProvider.GetRequiredService<SuraLinkWindow>().Close();
        }
    }
}
