using QualeZo.Models.SignIn;
using ObreLix.UMS.ApiClient.Models;
using System.Threading.Tasks;

namespace ObreLix.UMS.ApiClient.UserInformationClient
{
    /// <summary>
    /// Contract of <see cref="UserInfoClient"/>.
    /// </summary>
    public interface IUserInfoClient
    {
        Task<UserInfoResponse> GetUserInfoAsync();

        /// <summary>
        /// Returns a PostResponse rather than user info.
        /// </summary>
        Task<PostResponse> SendUserNameAsync(UserName userName);
    }
}
