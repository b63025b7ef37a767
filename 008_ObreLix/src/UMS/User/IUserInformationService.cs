using QualeZo.Models.SignIn;
using ObreLix.Services.Logging;
using ObreLix.UMS.ApiClient.UserInformationClient;
using ObreLix.UMS.Storage;
using System;
using System.Threading.Tasks;

namespace ObreLix.UMS.User
{
    /// <summary>
    /// Contract of <see cref="UserInformationService"/>.
    /// </summary>
    public interface IUserInformationService
    {
        Task UpdateUserInformationAsync(string fullName);

        Task<bool> UserInformationProvidedAsync();
    }
}
