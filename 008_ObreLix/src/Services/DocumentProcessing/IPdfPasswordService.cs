using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObreLix.Resources.Extensions;
using ObreLix.ViewModels.Dialog;
using System;
using System.Windows;
using ObreLix.Interfaces;

namespace ObreLix.Services.DocumentProcessing
{
    /// <summary>
    /// Contract of <see cref="PdfPasswordService"/>.
    /// </summary>
    public interface IPdfPasswordService
    {
        void CheckPasswordRequired(IEnumerable<string> documentPaths, CancellationTokenSource cancellationTokenSource);

        string GetPassword(string documentPath);

        void RemoveAllPasswords();

        void SavePassword(string documentPath, string password);
    }
}
