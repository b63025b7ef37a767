/*
 * Wraps static System.IO file and directory calls behind IFileService, so callers can read text,
 * test existence, list files by pattern and check write access through one replaceable object. The
 * write check reads the directory's access control list, inherited rules included, and decides
 * from the rules that allow or deny Write.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using QualeZo.Interfaces;

namespace QualeZo.Services
{
    public class FileService : IFileService
    {
        public string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public bool HasWritePermissionOnDirectory(string path)
        {
            bool writeAllow = false;
            bool writeDeny = false;
            var accessControlList = new DirectoryInfo(path).GetAccessControl();
            var accessRules = accessControlList.GetAccessRules(
                true, true, typeof(SecurityIdentifier));
            // An empty rule list gives false, since no rule grants write.
            if (accessRules.Count == 0) return false;


            foreach (FileSystemAccessRule rule in accessRules)
            {
                // Only rules that cover every bit of the composite Write right count; a rule
                // holding part of it, such as AppendData alone, is skipped.
                if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write)
                    continue;

                if (rule.AccessControlType == AccessControlType.Allow)
                    writeAllow = true;
                else if (rule.AccessControlType == AccessControlType.Deny)
                {
                    writeDeny = true;
                    // One matching deny rule settles the result as false, so the loop stops there.
                    break;
                }
            }

            // Allow rules alone give true; any deny, even alongside allows, gives false.
            return writeAllow && !writeDeny;
        }

        public string[] GetFiles(string directoryPath, string searchPattern)
        {
            return Directory.GetFiles(directoryPath, searchPattern);
        }
    }
}
