/*
 * Finds and reads a license.txt file near the executable, returning its trimmed text, or an empty
 * string if the file is missing or cannot be read. Every public call works out the path again.
 * Errors are logged and turned into false or an empty string, never thrown.
 */
using QualeZo.Services;
using QualeZo.Utils;
using ObreLix.Services.Logging;
using System;
using System.IO;

namespace ObreLix.UMS.License
{
    public class LicenseFileProvider : ILicenseFileProvider
    {
        private readonly IFileService fileService;
        private readonly ILogger logger;

        public LicenseFileProvider(IFileService _fileService, ILogger _logger)
        {
            fileService = _fileService;
            logger = _logger;
        }

        public bool LicenseFileExist()
        {
            try
            {
                return fileService.FileExists(GetLicensePath());
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while checking if license file exists", e));
                return false;
            }
        }

        public string GetLicenseFromFile()
        {
            try
            {
                if (!LicenseFileExist())
                {
                    return string.Empty;
                }

                // Trimming means a file holding only whitespace gives an empty string, the same
                // result as a missing file or a read error.
                return fileService.ReadAllText(GetLicensePath()).Trim();
            }
            catch (Exception e)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error while reading license file", e));
                return string.Empty;
            }
        }

        /// <summary>
        /// The path returned may not exist. If neither candidate has the file, the fallback is
        /// returned and LicenseFileExist reports false. If GetDirectoryName returns null,
        /// Path.Combine throws, and the caller catches it.
        /// </summary>
        private string GetLicensePath()
        {
            var path = Path.Combine(QualeZo.Utils.Util.GetExecutablePath(), "license.txt");
            if (!fileService.FileExists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(QualeZo.Utils.Util.GetExecutablePath()), "license.txt");
            }

            return path;
        }
    }
}
