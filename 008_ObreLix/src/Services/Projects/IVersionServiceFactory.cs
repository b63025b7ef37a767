using ObreLix.Interfaces;

namespace ObreLix.Services.Projects
{
    /// <summary>
    /// Contract of <see cref="VersionServiceFactory"/>.
    /// </summary>
    public interface IVersionServiceFactory
    {
        IVersionService CreateVersionService(string projectId);
    }
}
