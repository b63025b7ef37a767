/*
 * Classifies license messages as error, warning or unknown.
 */
namespace QualeZo.Services.License.Models {
  public enum LicenseMessageType {
    Unknown,
    Error,
    Warning
  }
}
