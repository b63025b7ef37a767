/*
 * One page of engagement files, merged across pages by GetMultipleDataPages.
 */
using IxdeLia.SuralinkIntegration.SuraLinkApi.Models.User;

namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles;

public class EngagementFilesResponse : MultiplePagesResponseBase<FileInfo>
{
}
