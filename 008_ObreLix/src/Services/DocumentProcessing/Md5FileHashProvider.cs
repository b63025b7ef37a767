/*
 * Returns a file's MD5 digest as 32 lower-case hex characters with no separators. The file is
 * opened read-only while other handles may keep reading or writing it.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ObreLix.Services.DocumentProcessing
{
    public class Md5FileHashProvider : IFileHashProvider
    {
        public string GetFileHash(string filePath)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }
}
