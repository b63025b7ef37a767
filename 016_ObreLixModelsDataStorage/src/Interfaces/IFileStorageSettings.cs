namespace ObreLix.Models.DataStorage.Interfaces
{
    /// <summary>
    /// Defines rules for generating paths to storage file storage project files.
    /// </summary>
    public interface IFileStorageSettings
    {
        /// <summary>
        /// ProjectPath is what IsImportDirectoryExisting checks.
        /// </summary>
        string ProjectPath { get; }

        /// <summary>
        /// ProjectDataPath is where imports and renamed folders are placed.
        /// </summary>
        string ProjectDataPath { get; }

        bool UseDefaultRootPath { get; set; }

        /// <summary>
        /// By default the new root is also written to isolated storage.
        /// </summary>
        void SetRootPath(string path, bool writeToIsolatedStorage = true);
    }
}
