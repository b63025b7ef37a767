/*
 * Holds the details of one downloaded file, meaning its name, path and the engagement, file and
 * request identifiers, stamped with the local time of creation.
 */
using System;

namespace IxdeLia.SuralinkIntegration
{
    public class FileDownloadInfo
    {
        public FileDownloadInfo(string fileName, string filePath, string engagementId, string fileId, string requestId)
        {
            FileName = fileName;
            FilePath = filePath;
            EngagementId = engagementId;
            FileId = fileId;
            RequestId = requestId;

            // Timestamp is set at construction, not passed in, but it stays settable afterwards.
            Timestamp = DateTimeOffset.Now;
        }

        public string FileName { get; set; }
        public string FilePath { get; set; }

        public string EngagementId { get; set; }
        public string FileId { get; set; }
        public string RequestId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
