/*
 * Locks and unlocks projects by name, each returning a bool, and checks lock state either
 * asynchronously or synchronously.
 */
using ObreLix.Models.DataStorage.Interfaces;
using System.Threading.Tasks;

namespace ObreLix.Models.DataStorage.Interfaces
{
    public interface IProjectLockService
    {
        Task<bool> LockProject(string projectName);

        Task<bool> UnlockProject(string projectName);

        Task<bool> IsProjectLockedAsync(string projectName);

        bool IsProjectLocked(string projectName);
    }
}
