
/*
 * Single settable switch for the SDK, off by default.
 */
namespace ObreLix.Models.Settings
{
    public class SdkSettings
    {
        public bool SdkEnabled { get; set; } = false;
    }
}
