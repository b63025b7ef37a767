/*
 * Holds a version string that defaults to "1.0" and a self-serve flag that is off by default.
 */
namespace QualeZo.Services.Settings
{
    public class ProductSettings
    {
        public string Version { get; set; } = "1.0";
        public bool IsSelfServeUser { get; set; }
    }
}
