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
