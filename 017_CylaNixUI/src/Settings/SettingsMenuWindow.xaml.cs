/*
 * Hosts the settings menu and builds a new SettingsMenuViewModel from the given provider, license
 * service and code toggles as its data context, so each window reloads the stored settings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using QualeZo.Services.License;
using QualeZo.Services.Settings;
using CylaNix.UI.Infrastructure;

namespace CylaNix.UI.Settings
{
    [ExcludeFromCodeCoverage]
    public partial class SettingsMenuWindow : Window, IWindow
    {
        public SettingsMenuWindow(ISettingsProvider settingsProvider, ILicenseValidationService licenseValidationService, CodeToggles codeToggles)
        {
            InitializeComponent();
            DataContext = new SettingsMenuViewModel(settingsProvider, licenseValidationService, codeToggles);
        }
    }
}
