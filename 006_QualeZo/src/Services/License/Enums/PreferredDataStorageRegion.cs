/*
 * Internal region choice whose descriptions hold the lowercase codes "eu" and "us".
 */
using System.ComponentModel;

namespace QualeZo.Services.License.Enums {
  internal enum PreferredDataStorageRegion  {
    [Description("")]
    None,
    [Description("eu")]
    EU,
    [Description("us")]
    US
  }
}
