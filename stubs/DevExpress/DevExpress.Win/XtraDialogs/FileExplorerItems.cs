// Stand-in for the DevExpress.XtraDialogs.FileExplorerExtensions nodes and event arguments (DevExpress WinForms, not served).
using System;
using System.Collections.Generic;
using System.IO;

namespace DevExpress.XtraDialogs.FileExplorerExtensions
{
    /// <summary>
    /// A folder shown by the file explorer.
    /// </summary>
    public class FileExplorerItem
    {
        public string FullPath { get; }
        public string DisplayName { get; }

        public FileExplorerItem(string fullPath, string displayName = null)
        {
            FullPath = fullPath;
            DisplayName = string.IsNullOrEmpty(displayName) ? (Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar)) is string name && name.Length > 0 ? name : fullPath) : displayName;
        }
    }

    public class CurrentItemChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Null when no item is current.
        /// </summary>
        public FileExplorerItem CurrentItem { get; }

        public CurrentItemChangedEventArgs(FileExplorerItem currentItem)
        {
            CurrentItem = currentItem;
        }
    }

    /// <summary>
    /// Root node listing the user's special folders and the machine's drives.
    /// </summary>
    public class EnvironmentSpecialFolderNode
    {
        private static readonly Environment.SpecialFolder[] Folders =
        {
            Environment.SpecialFolder.Desktop,
            Environment.SpecialFolder.MyDocuments,
            Environment.SpecialFolder.UserProfile,
        };

        public IEnumerable<FileExplorerItem> GetItems()
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Environment.SpecialFolder folder in Folders)
            {
                string path = Environment.GetFolderPath(folder);
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path) && seen.Add(path))
                {
                    yield return new FileExplorerItem(path);
                }
            }
            // On Unix the file-system root stands for the drives; the other mount points lie under it.
            string[] drives = Path.DirectorySeparatorChar == '\\' ? Directory.GetLogicalDrives() : new[] { "/" };
            foreach (string drive in drives)
            {
                if (Directory.Exists(drive) && seen.Add(drive))
                {
                    yield return new FileExplorerItem(drive, drive);
                }
            }
        }
    }
}
