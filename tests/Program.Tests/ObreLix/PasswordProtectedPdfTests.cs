using System;
using System.IO;
using ObreLix.Services.DocumentProcessing;
using PdfSharp.Pdf;
using Xunit;

namespace Program.Tests.ObreLix
{
    /// <summary>
    /// New project / new version: PdfPasswordService asks PdfEncryptionService whether a chosen PDF
    /// needs a password to open, and checks the password the user types.
    /// </summary>
    public class PasswordProtectedPdfTests : IDisposable
    {
        /// <summary>
        /// A new folder per instance; xUnit makes one instance per test, and Dispose deletes the
        /// folder with everything in it.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obrelix-pwd-" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WritePdf(string name, string userPassword)
        {
            var document = new PdfDocument();
            document.AddPage();
            // Null writes a PDF without encryption.
            if (userPassword != null)
            {
                document.SecuritySettings.UserPassword = userPassword;
                // The owner password differs from the user password, so the tests below open the
                // file with the user password.
                document.SecuritySettings.OwnerPassword = userPassword + "-owner";
            }

            string path = Path.Combine(folder, name);
            document.Save(path);
            return path;
        }

        [Fact]
        public void EncryptedStatement_NeedsItsPassword()
        {
            IPdfEncryptionService service = new PdfEncryptionService();
            string path = WritePdf("locked.pdf", "s3cret");

            Assert.True(service.IsPdfEncrypted(path));
            Assert.True(service.IsPasswordCorrect(path, "s3cret"));
            Assert.False(service.IsPasswordCorrect(path, "wrong"));
        }

        [Fact]
        public void PlainStatement_IsNotEncrypted()
        {
            Assert.False(new PdfEncryptionService().IsPdfEncrypted(WritePdf("open.pdf", null)));
        }
    }
}
