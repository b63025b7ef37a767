using System;
using IxdeLia.SuralinkIntegration.Services.Interfaces;
using IxdeLia.SuralinkIntegration.SuraLinkApi;
using IxdeLia.SuralinkIntegration.ViewModels;
using IxdeLia.SuralinkIntegration.Views;
using log4net;
using Microsoft.Extensions.DependencyInjection;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// Builds a new container on every Start, because a closed window cannot be shown again.
    /// </summary>
    public static class DependencyManager
    {
        public static IServiceProvider Services { get; private set; }

        public static void PopulateDependencies(ISuralinkDependencyProvider suralinkDependencyProvider)
        {
            var services = new ServiceCollection().AddSuralinkServices(suralinkDependencyProvider);
            // The window is one instance per container: its view model hooks its Closing event.
            services.AddSingleton<SuraLinkWindow>();
            services.AddSingleton<ISuraLinkViewModel, SuraLinkViewModel>();
            services.AddTransient<LoginViewModel>();
            services.AddTransient<EngagementsListViewModel>();
            services.AddTransient<DocumentsListViewModel>();
            Services = services.BuildServiceProvider();
        }

        /// <summary>
        /// Registers the host's services, the shared state and the SuraLink client, without any view.
        /// </summary>
        public static IServiceCollection AddSuralinkServices(this IServiceCollection services, ISuralinkDependencyProvider provider)
        {
            services.AddSingleton(provider.Logger ?? LogManager.GetLogger(typeof(SuralinkIntegration)));
            services.AddSingleton(provider.ApiKeyManager);
            services.AddSingleton(provider.UserManager);
            services.AddSingleton<NavigationStorage>();
            services.AddSingleton<AppContext>();
            services.AddSingleton<INavigationService, NavigationService>();
            services.AddSingleton<IFileService, FileService>();
            services.AddSingleton<ISuraLinkHttpClient>(sp => new SuraLinkHttpClient(
                sp.GetRequiredService<ILog>(), sp.GetRequiredService<ISuralinkApiKeyManager>(), provider.ApiBaseAddress));
            services.AddSingleton<ISuraLinkApi, SuraLinkApi.SuraLinkApi>();
            return services;
        }
    }
}
