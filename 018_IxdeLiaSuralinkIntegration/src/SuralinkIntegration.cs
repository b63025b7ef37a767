/*
 * Entry point for the integration. Start fills the dependency container from the caller's
 * provider, makes the login view model the current navigation view, and returns the main window
 * bound to its view model without showing it. SendResult passes a result to whoever subscribes to
 * the static ResultEvent.
 */
using System;
using System.Windows;
using IxdeLia.SuralinkIntegration.Services;
using IxdeLia.SuralinkIntegration.ViewModels;
using IxdeLia.SuralinkIntegration.Views;
using Microsoft.Extensions.DependencyInjection;

namespace IxdeLia.SuralinkIntegration
{
    public class SuralinkIntegration
    {
        public static event EventHandler<ResultEventArgs> ResultEvent;

        public static Window Start(ISuralinkDependencyProvider suralinkDependencyProvider)
        {
            // Must run first, because every later GetRequiredService call reads
            // DependencyManager.Services.
            DependencyManager.PopulateDependencies(suralinkDependencyProvider);

            //Set initial view
            var navigationStorage = DependencyManager.Services.GetRequiredService<NavigationStorage>();
            navigationStorage.CurrentViewModel = DependencyManager.Services.GetRequiredService<LoginViewModel>();

            var window = DependencyManager.Services.GetRequiredService<SuraLinkWindow>();
            window.DataContext = DependencyManager.Services.GetRequiredService<ISuraLinkViewModel>();

            return window;
        }

        public static void SendResult(ResultEventArgs response)
        {
            // Raised with a null sender, and with no subscribers the result is dropped.
            ResultEvent?.Invoke(null, response);
        }
    }
}
