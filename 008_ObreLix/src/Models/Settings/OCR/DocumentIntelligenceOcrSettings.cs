/*
 * Holder for an OCR service's on/off flag, endpoint and key, exposed through IOcrSettings; only
 * the constructor can set them.
 */
namespace ObreLix.Models.Settings.OCR
{
    public class DocumentIntelligenceOcrSettings : IOcrSettings
    {
        /// <summary>
        /// Endpoint comes before key in the parameter list. Swapping the two still compiles but
        /// stores each in the wrong property.
        /// </summary>
        public DocumentIntelligenceOcrSettings(bool _enabled, string _endpoint, string _key)
        {
            Enabled = _enabled;
            Key = _key;
            Endpoint = _endpoint;
        }

        public bool Enabled { get; private set; }

        public string Key { get; private set; }

        public string Endpoint { get; private set; }
    }
}
