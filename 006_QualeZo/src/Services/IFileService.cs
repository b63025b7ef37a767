namespace QualeZo.Services
{
    /// <summary>
    /// Wraps file system access: reading text, checking whether files and directories exist,
    /// checking write permission, and listing files that match a pattern.
    /// </summary>
    public interface IFileService
    {
        string ReadAllText(string filePath);
        bool FileExists(string filePath);
        bool DirectoryExists(string directoryPath);
        bool HasWritePermissionOnDirectory(string path);

        string[] GetFiles(string directoryPath, string searchPattern);
    }
}
