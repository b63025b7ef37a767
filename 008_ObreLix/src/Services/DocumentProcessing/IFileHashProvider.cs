namespace ObreLix.Services.DocumentProcessing
{
    /// <summary>
    /// Contract of <see cref="Md5FileHashProvider"/>.
    /// </summary>
    public interface IFileHashProvider
    {
        string GetFileHash(string filePath);
    }
}
