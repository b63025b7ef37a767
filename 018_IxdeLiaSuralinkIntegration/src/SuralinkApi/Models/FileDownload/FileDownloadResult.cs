/*
 * Plain data holder for one downloaded file: its name, its local path and the engagement, file and
 * request identifiers it came from.
 */
namespace IxdeLia.SuralinkIntegration.SuralinkApi.Models.FileDownload
{
    public class FileDownloadResult
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string EngagementId { get; set; }

        public string FileId { get; set; }

        public string RequestId { get; set; }
    }
}
