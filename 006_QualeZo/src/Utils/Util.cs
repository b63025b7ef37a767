using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace QualeZo.Utils
{
    /// <summary>
    /// Small helpers about the running program and this machine.
    /// </summary>
    public static class Util
    {
        private const string RandomCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Full path of the program's executable (the entry assembly), or of this library when
        /// there is no entry assembly.
        /// </summary>
        public static string GetExecutablePath()
        {
            string path = Environment.ProcessPath;
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null && !string.IsNullOrEmpty(entry.Location))
            {
                path = entry.Location;
            }
            return path ?? Path.Combine(AppContext.BaseDirectory, typeof(Util).Assembly.GetName().Name + ".dll");
        }

        /// <summary>
        /// SHA-256 (hex) of the machine and user name: identifies this installation without sending
        /// either name.
        /// </summary>
        public static string GetHashedId()
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// A random string of letters and digits from a cryptographic random source.
        /// </summary>
        public static string GenerateRandomString(int length)
        {
            var builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(RandomCharacters[RandomNumberGenerator.GetInt32(RandomCharacters.Length)]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// "1 snip" or "n snips", as shown after a document's name.
        /// </summary>
        public static string GetDisplayMultipleSnips(int numberOfSnips)
        {
            return numberOfSnips == 1 ? "1 snip" : $"{numberOfSnips} snips";
        }
    }
}
