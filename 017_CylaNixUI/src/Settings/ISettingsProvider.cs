/*
 * Reads application settings as a SettingsDto and saves them back.
 */
namespace CylaNix.UI.Settings
{
    public interface ISettingsProvider
    {
        SettingsDto GetSettings();
        void SaveSettings(SettingsDto settingsDto);
    }
}
