using System.IO;
using IxdeLia.SuralinkIntegration.Services.Interfaces;

namespace IxdeLia.SuralinkIntegration.Services
{
    /// <summary>
    /// Writes files through System.IO; an existing file is overwritten.
    /// </summary>
    public class FileService : IFileService
    {
        public void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
