/*
 * Holds a single state, whose display label comes from its Description attribute.
 */
using System.ComponentModel;

namespace QualeZo.Services.License.Enums {
  public enum LicenseState {
    [Description("View Only Mode")]
    ViewOnlyMode
  }
}
