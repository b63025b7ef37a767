/*
 * Checks project names and locations and makes names usable as file names. All disk access goes
 * through IFileService, and a settings flag decides whether name checks happen at all. Each check
 * returns a bool and puts a localized message in the out parameter, empty on success.
 */
using System;
using System.Linq;
using System.IO;
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage.Interfaces;
using QualeZo.Services;
using ObreLix.Properties;

namespace ObreLix.Services
{
    public class ValidationService : IValidationService
	{
		private readonly IFileStorageSettings storageSettings;
        private readonly IFileService fileService;

        public ValidationService(IFileStorageSettings _storageSettings, IFileService _fileService)
		{
			storageSettings = _storageSettings;
			fileService = _fileService;
		}

        /// <summary>
        /// With the default root path, every name passes without touching the disk. Otherwise
        /// projectPath must exist and must not already hold a .dsfss file whose base name equals
        /// the trimmed name, so " Report " clashes with Report.dsfss.
        /// </summary>
        public bool IsProjectNameValid(string projectName, string projectPath, out string validationMessage)
        {
            if (storageSettings.UseDefaultRootPath)
            {
                validationMessage = string.Empty;
                return true;
            }

            if (!fileService.DirectoryExists(projectPath))
            {
                validationMessage = Properties.Resources.NewProjectWindow_ProjectLocationNotSet;
                return false;
            }

            var existingFiles = fileService.GetFiles(projectPath, "*.dsfss");
            foreach (var existingFile in existingFiles)
            {
                // Ordinal ==, so names differing only in case do not clash.
                if (Path.GetFileNameWithoutExtension(existingFile) == projectName.Trim())
                {
                    validationMessage = Properties.Resources.NewProjectWindow_ProjectWithNameExists;
                    return false;
                }
            }

            validationMessage = string.Empty;
            return true;
        }

        public bool IsProjectLocationValid(string projectLocationPath, out string validationMessage)
        {
            // Existence is checked before write permission, so a missing folder reports
            // "inaccessible" rather than "not writable".
            if (!fileService.DirectoryExists(projectLocationPath))
            {
                validationMessage = Properties.Resources.Error_ProjectLocationInaccessible;
                return false;
            }

            if (!fileService.HasWritePermissionOnDirectory(projectLocationPath))
            {
                validationMessage = Properties.Resources.Error_ProjectLocationNotWritable;
                return false;
            }

            validationMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Splits on every invalid file-name character and joins the pieces with '&amp;', so each
        /// invalid character becomes '&amp;': "a/b:c" gives "a&amp;b&amp;c" and "a//b" gives
        /// "a&amp;&amp;b". Null or whitespace-only input returns empty, and valid names come back
        /// untrimmed.
        /// </summary>
        public string GetSanitizedProjectName(string projectName)
        {
            if (string.IsNullOrWhiteSpace(projectName))
            {
                return string.Empty;
            }

	        var invalidFileNameChars = Path.GetInvalidFileNameChars();
	        var splitName = projectName.Split(invalidFileNameChars);
	        // More than one piece means at least one invalid character was found.
	        if (splitName.Count() > 1)
	        {
		        return string.Join("&", splitName);
	        }

	        return projectName;
        }
    }
}
