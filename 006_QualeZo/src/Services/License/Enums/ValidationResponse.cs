/*
 * Three-way result that ILicenseService.Validate returns for a product name.
 */
namespace QualeZo.Services.License.Enums {
  public enum ValidationResponse {
    NotFound,
    ReadOnly,
    Enabled
  }
}
