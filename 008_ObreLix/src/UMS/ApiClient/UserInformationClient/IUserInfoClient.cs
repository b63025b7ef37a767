using QualeZo.Models.SignIn;
using QualeZo.Services.Api;
using QualeZo.Services.Api.Models;
using ObreLix.Models.Settings;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient.Models;
using ObreLix.UMS.Storage;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObreLix.UMS.ApiClient.UserInformationClient
{
    /// <summary>
    /// Contract of <see cref="UserInfoClient"/>.
    /// </summary>
    public interface IUserInfoClient
    {
        Task<UserInfoResponse> GetUserInfoAsync();

        Task<PostResponse> SendUserNameAsync(UserName userName);
    }
}
