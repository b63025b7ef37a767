using ObreLix.Interfaces;

namespace ObreLix.UMS.License
{
    /// <summary>
    /// Contract of <see cref="UmsLicenseCheckService"/>.
    /// </summary>
    public interface IUmsLicenseCheckService : ILicenseCheckService
    {
        bool SignInRequired { get; }
    }
}
