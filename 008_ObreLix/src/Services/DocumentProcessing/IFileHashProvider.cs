using System;
using System.IO;
using System.Security.Cryptography;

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
