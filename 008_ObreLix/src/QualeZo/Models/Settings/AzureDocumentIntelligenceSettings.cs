namespace QualeZo.Models.Settings
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents the class to add AzureDocumentIntelligenceSettings configurations. The settings can be read throughout the application using <see cref="IConfiguration"/> or <see cref="IOptions{TOptions}"/>.
    /// </summary>
    public class AzureDocumentIntelligenceSettings
    {
        /// <summary>
        ///Gets or sets the retry count when calling ADI Service.
        /// </summary>
        public int RetryCount { get; set; } = 1;


        /// <summary>
        ///Gets or sets the delay in seconds when calling ADI Service.
        /// </summary>
        public int Delay { get; set; } = 1;

        /// <summary>
        ///Gets or sets the max delay in seconds for Slowdown when calling ADI Service.
        /// </summary>
        public int MaxDelay { get; set; } = 1;
    }
}
