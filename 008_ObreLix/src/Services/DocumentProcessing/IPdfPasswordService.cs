using System.Collections.Generic;
using System.Threading;

namespace ObreLix.Services.DocumentProcessing
{
    /// <summary>
    /// Contract of <see cref="PdfPasswordService"/>.
    /// </summary>
    public interface IPdfPasswordService
    {
        /// <summary>
        /// Receives the source, not a token, so it can cancel as well as observe cancellation.
        /// </summary>
        void CheckPasswordRequired(IEnumerable<string> documentPaths, CancellationTokenSource cancellationTokenSource);

        string GetPassword(string documentPath);

        void RemoveAllPasswords();

        void SavePassword(string documentPath, string password);
    }
}
