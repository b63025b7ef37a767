/*
 * Carries a run's outcome to ResultEvent subscribers: a status flag plus optional lists of
 * downloaded file details and failed downloads.
 */
using System;
using System.Collections.Generic;

namespace IxdeLia.SuralinkIntegration
{
    public class ResultEventArgs : EventArgs
    {
        public ResultEventArgs(
            bool status,
            List<FileDownloadInfo> downloadedFiles = null,
            List<string> failedFileDownloads = null)
        {
            Status = status;
            // Both lists stay null when omitted, so handlers must check for null before iterating.
            DownloadedFiles = downloadedFiles;
            FailedFileDownloads = failedFileDownloads;
        }

        public bool Status { get; set; }

        public List<FileDownloadInfo> DownloadedFiles { get; set; }

        public List<string> FailedFileDownloads { get; set; }
    }
}
