/*
 * Member names equal the licensing method key strings defined in LicenseContants.
 */
namespace QualeZo.Services.License.Enums {
  public enum LicensingMethod {
    CompanyLevelLicensing,
    UserLevelLicensing
  }
}
