using ObreLix.UMS.ApiClient.Models;
using System.Threading.Tasks;

namespace ObreLix.UMS.ApiClient
{
    /// <summary>
    /// Contract of <see cref="AuthClient"/>.
    /// </summary>
    public interface IAuthClient
    {
        /// <summary>
        /// Each call returns an ErrorType, not the tokens themselves.
        /// </summary>
        Task<ErrorType> RefreshTokensWithOneTimeCodeAsync();

        Task<ErrorType> RefreshAccessTokenAsync();

        Task<ErrorType> RefreshLicenseAsync(string companyId, string companySubject);
    }
}
