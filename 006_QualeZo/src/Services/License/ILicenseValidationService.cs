/*
 * Declares per-kind license checks whose names follow the three ValidationResponse values; Action
 * has no IsNotFound overload, unlike Feature and Customization.
 */
using QualeZo.Services.License.Enums;

namespace QualeZo.Services.License {
  public interface ILicenseValidationService {
    bool IsEnabled(Feature feature);
    bool IsEnabled(Customization customization);
    bool IsEnabled(Action action);
    bool IsReadOnlyOrEnabled(Feature feature);
    bool IsReadOnlyOrEnabled(Customization customization);
    bool IsReadOnlyOrEnabled(Action action);
    bool IsNotFound(Feature feature);
    bool IsNotFound(Customization customization);
  }
}
