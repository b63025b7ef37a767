using System.Threading.Tasks;

namespace QualeZo.Services
{
    /// <summary>
    /// Reports asynchronously whether the machine has internet access.
    /// </summary>
    public interface INetworkService
    {
        Task<bool> HasInternetAccess();
    }
}
