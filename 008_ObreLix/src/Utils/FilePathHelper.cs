/*
 * Handles file path extensions: one method appends a default extension when it is missing, and the
 * other flags Excel, .zip and .dsfss files.
 */
using QualeZo.Utils;
using System.IO;

namespace ObreLix.Utils
{
    public static class FilePathHelper
    {
        public static void SanitizeFilePath(ref string filePath, string defaultExt)
        {
            // Example: "report" with ".pdf" becomes "report.pdf"; the check is case-sensitive.
            if (!string.IsNullOrEmpty(defaultExt) && !filePath.EndsWith(defaultExt))
                filePath += (defaultExt);
        }

        public static bool InvalidFileExtension(string filePath)
        {
            var fileExtension = Path.GetExtension(filePath);
            return PdfUtils.ExtensionIsExcelFile(fileExtension) || fileExtension == ".zip" || fileExtension == ".dsfss";
        }
    }
}
