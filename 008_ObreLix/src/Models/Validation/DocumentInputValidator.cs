/*
 * Checks a document file path and returns a pass/fail flag plus a resource-based error message the
 * caller can show.
 */
using ObreLix.Interfaces;
using ObreLix.Properties;
using ObreLix.Utils;

namespace ObreLix.Models.Validation
{
    public class DocumentInputValidator : IDocumentInputValidator
    {
        public bool ValidateDocumentInput(string filePath, bool required, out string message)
        {
             message = string.Empty;

            // A blank path passes only when the document is optional, and the message stays empty.
            if (!required && string.IsNullOrWhiteSpace(filePath))
            {
                return true;
            }

            if (required && string.IsNullOrWhiteSpace(filePath))
            {
                message = Properties.Resources.NewProjectWindow_Error_NoCurrentYearAdded;
                return false;
            }

            // The extension check only sees non-blank paths, because both blank cases have already
            // returned.
            if (FilePathHelper.InvalidFileExtension(filePath))
            {
                message = Properties.Resources.NewProjectWindow_Error_InvalidFormat;
                return false;
            }

            return true;
        }
    }
}
