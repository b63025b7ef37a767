using System;
using System.IO;
using System.Security.Cryptography;

namespace QualeZo.Utils
{
    /// <summary>
    /// Endpoint checks and paths of documents relative to their workbook.
    /// </summary>
    public static class UriUtils
    {
        /// <summary>
        /// True when the endpoint is an absolute https address.
        /// </summary>
        public static bool ApiEndpointIsSecure(string endpoint)
        {
            return Uri.TryCreate(endpoint, UriKind.Absolute, out Uri uri) && uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Random bytes as base64url text without padding (an OAuth state value).
        /// </summary>
        public static string RandomDataBase64url(int length)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(length)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static bool FileExistsAbsolute(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
        }

        public static bool FileExistsRelative(string relativeFilePath, string workbookPath)
        {
            return FileExistsAbsolute(GetFullPathRelativeToWorkbookPath(workbookPath, relativeFilePath));
        }

        /// <summary>
        /// Resolves a path relative to the workbook's folder (workbookPath may name the workbook
        /// file or its folder); an absolute path is returned as it is, and null when either is missing.
        /// </summary>
        public static string GetFullPathRelativeToWorkbookPath(string workbookPath, string relativeFilePath)
        {
            if (string.IsNullOrEmpty(workbookPath) || string.IsNullOrEmpty(relativeFilePath))
            {
                return null;
            }
            return Path.GetFullPath(Path.Combine(GetWorkbookFolder(workbookPath), relativeFilePath));
        }

        /// <summary>
        /// The path of a file relative to the workbook's folder; the path unchanged when no
        /// workbook path is known.
        /// </summary>
        public static string GetRelativeToWorkbookPath(string workbookPath, string filePath)
        {
            if (string.IsNullOrEmpty(workbookPath) || string.IsNullOrEmpty(filePath))
            {
                return filePath;
            }
            return Path.GetRelativePath(GetWorkbookFolder(workbookPath), filePath);
        }

        private static string GetWorkbookFolder(string workbookPath)
        {
            return Directory.Exists(workbookPath) ? workbookPath : Path.GetDirectoryName(workbookPath);
        }
    }
}
