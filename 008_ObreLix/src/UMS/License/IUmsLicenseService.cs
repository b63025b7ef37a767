using QualeZo.Services.License;
using ObreLix.UMS.ApiClient.Models;
using System.Threading.Tasks;

namespace ObreLix.UMS.License
{
    /// <summary>
    /// Contract of <see cref="UmsLicenseService"/>.
    /// </summary>
    public interface IUmsLicenseService : ILicenseService
    {
        /// <summary>
        /// Adds sign-in state to ILicenseService.
        /// </summary>
        bool SignInRequired { get; }

        bool CanSkipLogin { get; }

        Task<ErrorType> SignInUser();
    }
}
