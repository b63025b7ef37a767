/*
 * File metadata from the engagement files listing; SuraLinkApi imports it through an alias because
 * the name clashes with System.IO.FileInfo.
 */
using System;

namespace IxdeLia.SuralinkIntegration.SuraLinkApi.Models.EngagementFiles;

public class FileInfo
{
    public int Id { get; set; }

    public int RequestId { get; set; }

    public string FileName { get; set; }

    public string FileType { get; set; }

    public int FileSize { get; set; }

    public DateTime? CreatedAt { get; set; }
}
