/*
 * Input for one download: the three ids become query parameters, and FileName and FileType build
 * the local file name.
 */
namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.FileDownload;

public class FileDownloadRequest
{
    public int AuditId { get; set; }

    public int RequestId { get; set; }

    public int FileId { get; set; }

    public string FileName { get; set; }

    public string FileType { get; set; }
}
