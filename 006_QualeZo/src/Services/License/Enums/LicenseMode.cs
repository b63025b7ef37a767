namespace QualeZo.Services.License.Enums {
  /// <summary>
  /// CompanyAndUserLicense is its own value, not a combination of flags.
  /// </summary>
  public enum LicenseMode {
    CompanyLicense,
    SelfServe,
    Ums,
    CompanyAndUserLicense,
    /// <summary>
    /// No valid licence is active.
    /// </summary>
    Unlicensed,
    AlwaysOn
  }
}
