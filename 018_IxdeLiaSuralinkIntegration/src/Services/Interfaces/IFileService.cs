namespace IxdeLia.SuralinkIntegration.Services.Interfaces
{
    /// <summary>
    /// Writes downloaded files to disk.
    /// </summary>
    public interface IFileService
    {
        void WriteAllBytes(string path, byte[] bytes);
    }
}
