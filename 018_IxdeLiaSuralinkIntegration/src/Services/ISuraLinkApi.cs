using System.Collections.Generic;
using System.Threading.Tasks;
using IxdeLia.SuralinkIntegration.SuralinkApi.Models.FileDownload;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.Engagement;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.FileDownload;
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;
using FileInfo = IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles.FileInfo;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// The SuraLink calls the view models make.
    /// </summary>
    public interface ISuraLinkApi
    {
        /// <summary>
        /// Takes an engagement id as an int.
        /// </summary>
        Task<List<FileInfo>> GetEngagementFiles(int engagementId);

        Task<List<Engagement>> GetEngagements(FirmUser user);

        /// <summary>
        /// One call takes a list of download requests and returns a list of results.
        /// </summary>
        Task<List<FileDownloadResult>> GetFiles(List<FileDownloadRequest> downloadRequestList);

        Task<FirmUser> FindUserByEmail(string email);

        /// <summary>
        /// Returns a FirmUser, not a bool.
        /// </summary>
        Task<FirmUser> IsUserValid(int userId);
    }
}
