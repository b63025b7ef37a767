/*
 * Names actions that ILicenseValidationService checks through its Action overloads.
 */
namespace QualeZo.Services.License.Enums {
  public enum Action {
    ExportWithSnipsAndComments,
    PasteImport,
    RemovePagesWithoutExceptionSnips,
    RemovePagesWithoutSnips
  }
}
