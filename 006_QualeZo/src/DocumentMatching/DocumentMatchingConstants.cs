/*
 * Holds the file-system paths and fixed names used for document-matching templates. By default,
 * the template XML file and folder paths sit under the user's application-data folder and the
 * download folder under My Documents, each formed by appending a resource string. SetTestPaths
 * replaces all three with paths rooted at the current directory, so it must run before any code
 * reads them.
 */
using System;
using System.IO;
using QualeZo.Resources;

namespace QualeZo.DocumentMatching
{
    public static class DocumentMatchingConstants
    {
        public static void SetTestPaths()
        {
            TemplatesXMLLocation = Environment.CurrentDirectory + CoreResources.DocumentMatchingTemplatesXMLFileLocation;
            TemplatesXMLLocationFolder = Environment.CurrentDirectory + CoreResources.DocumentMatchingTemplatesXMLFolderLocation;
            TemplatesDownloadFolder = Environment.CurrentDirectory + CoreResources.DocumentMatchingTemplateSaveToFolderLocation;
        }

        public static void DeleteFileInTemplatesFolder(string fileName)
        {
            // A missing folder is created and the method returns, since a new folder holds no file
            // to delete.
            if (!Directory.Exists(TemplatesXMLLocationFolder))
            {
                Directory.CreateDirectory(TemplatesXMLLocationFolder);
                return;
            }

            // A file that does not exist is skipped without error.
            var pathToFile = Path.Combine(TemplatesXMLLocationFolder, fileName);
            if (File.Exists(pathToFile))
            {
                File.Delete(pathToFile);
            }
        }

        public static string TemplatesXMLLocation { get; private set; } =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CoreResources.DocumentMatchingTemplatesXMLFileLocation;
        public static string TemplatesXMLLocationFolder { get; private set; } =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + CoreResources.DocumentMatchingTemplatesXMLFolderLocation;
        public static string TemplatesDownloadFolder { get; private set; } =
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + CoreResources.DocumentMatchingTemplateSaveToFolderLocation;

        public static readonly string TemplatesTag = "templates";

        public static readonly string TemporaryWorkbookFileName = "cpywkbk.xlsx";
    }
}
