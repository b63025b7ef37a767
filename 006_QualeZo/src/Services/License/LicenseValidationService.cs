using QualeZo.Services.License.Enums;

namespace QualeZo.Services.License
{
    /// <summary>
    /// Answers feature, customization and action checks from the active licence's products,
    /// looked up by each member's description.
    /// </summary>
    public class LicenseValidationService : ILicenseValidationService
    {
        private readonly ILicenseService licenseService;

        public LicenseValidationService(ILicenseService licenseService)
        {
            this.licenseService = licenseService;
        }

        /// <summary>
        /// Enabled only on a read-write licence. A listed product on any other licence gives false
        /// here.
        /// </summary>
        public bool IsEnabled(Feature feature) => Validate(feature) == ValidationResponse.Enabled;
        public bool IsEnabled(Customization customization) => Validate(customization) == ValidationResponse.Enabled;
        public bool IsEnabled(Action action) => Validate(action) == ValidationResponse.Enabled;
        /// <summary>
        /// True for both ReadOnly and Enabled.
        /// </summary>
        public bool IsReadOnlyOrEnabled(Feature feature) => Validate(feature) != ValidationResponse.NotFound;
        public bool IsReadOnlyOrEnabled(Customization customization) => Validate(customization) != ValidationResponse.NotFound;
        public bool IsReadOnlyOrEnabled(Action action) => Validate(action) != ValidationResponse.NotFound;
        public bool IsNotFound(Feature feature) => Validate(feature) == ValidationResponse.NotFound;
        public bool IsNotFound(Customization customization) => Validate(customization) == ValidationResponse.NotFound;

        /// <summary>
        /// Matching uses the member's description, not its name. Changing a description changes
        /// which licence product it matches.
        /// </summary>
        private ValidationResponse Validate(System.Enum member) => licenseService.Validate(member.GetDescription());
    }
}
