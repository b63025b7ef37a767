/*
 * Holds a Track string, empty by default, and a staging flag that is off by default.
 */
namespace QualeZo.Services.Settings
{
    public class GeneralSettings
    {
        public string Track { get; set; } = "";
        public bool EnableStagingEnvironment { get; set; }
    }
}
