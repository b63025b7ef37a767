/*
 * Declares a cloneable license that reports its token, add-in information, product membership and
 * whether its version matches an expected one.
 */
using System;
using QualeZo.Services.License.Models;

namespace QualeZo.Services.License {
  public interface ILicense : ICloneable {
    JSAddinInformation JSAddinInformation { get; }
    string Token { get; }
    bool CanContainProducts();
    bool ContainsProduct(string productName);
    bool IsLicenseVersionValid(string expectedLicenseVersion);
  }
}
