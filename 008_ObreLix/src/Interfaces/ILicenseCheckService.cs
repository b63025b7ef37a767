/*
 * Exposes feature flags and license validity, plus an asynchronous validation call that takes an
 * API URL.
 */
using System.Threading.Tasks;

namespace ObreLix.Interfaces;

public interface ILicenseCheckService
{
    bool AutomationEnabled { get; }

    bool LicenseValid { get; }

    bool MetricsEnabled { get; }

    bool ConfigureFileLocationEnabled { get; }

    Task ValidateLicense(string apiUrl);
}
