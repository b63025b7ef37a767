/*
 * Collects and remembers PDF passwords for the lifetime of this service, keyed by each file's hash
 * from IFileHashProvider rather than by its path. CheckPasswordRequired tests the first and last
 * document paths. If either is encrypted and has no stored password, it builds a
 * PasswordWindowViewModel, shows it through the window service and stores whatever passwords the
 * dialog holds afterwards. GetPassword later reads from the same dictionary, and
 * RemoveAllPasswords empties it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObreLix.Resources.Extensions;
using ObreLix.ViewModels.Dialog;
using System;
using System.Windows;
using ObreLix.Interfaces;

namespace ObreLix.Services.DocumentProcessing;

public class PdfPasswordService : IPdfPasswordService
{
    private readonly ObreLix.Interfaces.IWindowService windowService;
    private readonly IPdfEncryptionService pdfEncryptionService;
    /// <summary>
    /// Maps file hash to password, so identical content at two paths shares one entry, while a
    /// changed file gets a new hash and needs a new password.
    /// </summary>
    private readonly Dictionary<string, string> documentPassword;
    private readonly IFileHashProvider fileHashProvider;

    public PdfPasswordService(ObreLix.Interfaces.IWindowService _windowService, IPdfEncryptionService _pdfEncryptionService, IFileHashProvider _fileHashProvider)
    {
        this.windowService = _windowService;
        this.pdfEncryptionService = _pdfEncryptionService;
        this.fileHashProvider = _fileHashProvider;
        documentPassword = new Dictionary<string, string>();
    }

    public void CheckPasswordRequired(IEnumerable<string> documentPaths, CancellationTokenSource cancellationTokenSource)
    {
        // An empty string here means that document needs no prompt; AskPassword receives both
        // values either way.
        string cyDocumentPasswordRequired = string.Empty;
        string pyDocumentPasswordRequired = string.Empty;

        if (pdfEncryptionService.IsPdfEncrypted(documentPaths.First()) && !IsPasswordSaved(documentPaths.First()))
        {
            cyDocumentPasswordRequired = documentPaths.First();
        }

        // Only the first and last paths are examined; the count check keeps a single-path list
        // from testing the same file twice, since Last would equal First.
        if (documentPaths.Count() > 1 && !string.IsNullOrEmpty(documentPaths.Last()) &&
            pdfEncryptionService.IsPdfEncrypted(documentPaths.Last()) && !IsPasswordSaved(documentPaths.Last()))
        {
            pyDocumentPasswordRequired = documentPaths.Last();
        }

        if (!string.IsNullOrEmpty(cyDocumentPasswordRequired) || !string.IsNullOrEmpty(pyDocumentPasswordRequired))
        {
            AskPassword(cyDocumentPasswordRequired, pyDocumentPasswordRequired, cancellationTokenSource);
        }
    }

    public string GetPassword(string documentPath)
    {
        var documentHash = fileHashProvider.GetFileHash(documentPath);

        if (documentPassword.TryGetValue(documentHash, out string password))
        {
            return password;
        }

        // An empty string, not null, signals that no password is stored for this file's hash.
        return string.Empty;
    }

    public void RemoveAllPasswords()
    {
        documentPassword.Clear();
    }

    private bool IsPasswordSaved(string documentPath)
    {
        var documentHash = fileHashProvider.GetFileHash(documentPath);
        return documentPassword.ContainsKey(documentHash);
    }

    private void AskPassword(string cyDocumentPath, string pyDocumentPath, CancellationTokenSource cancellationTokenSource)
    {
        var passwordWindowViewModel = new PasswordWindowViewModel(this.pdfEncryptionService, this.windowService, cyDocumentPath, pyDocumentPath, cancellationTokenSource);
        this.windowService.ShowPasswordWindow(passwordWindowViewModel);
        
        // An empty password from the dialog means nothing was entered, so nothing is stored for
        // that document.
        if (!string.IsNullOrEmpty(passwordWindowViewModel.CyDocumentPassword))
        {
            SavePassword(cyDocumentPath, passwordWindowViewModel.CyDocumentPassword);
        }

        if (!string.IsNullOrEmpty(passwordWindowViewModel.PyDocumentPassword))
        {
            SavePassword(pyDocumentPath, passwordWindowViewModel.PyDocumentPassword);
        }
    }

    public void SavePassword(string documentPath, string password)
    {
        var documentHash = fileHashProvider.GetFileHash(documentPath);
        // The first password stored for a hash wins; later calls for the same content are ignored
        // rather than overwriting it.
        if (!documentPassword.ContainsKey(documentHash))
        {
            documentPassword.Add(documentHash, password);
        }
    }
}
