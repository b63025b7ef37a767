/*
 * Drives the main window. The scan command runs the business-logic scan on the thread pool and
 * shows a modal progress window whose cancel action stops the scan. When the scan finishes, it
 * reports limit and access problems and refills the workbook list. ScanSelectedFolderAsync and
 * GetWorkbooksAsync share the isScanInProgress and progressPopup fields: GetWorkbooksAsync sets
 * the flag before its first await, so the caller sees it and opens the popup, and
 * GetWorkbooksAsync itself closes that popup after the scan and a one-second pause.
 */
using IxdeLia.WorkbookScanner.Core;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.Models.Search;
using IxdeLia.WorkbookScanner.Properties;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxdeLia.WorkbookScanner.ViewModels
{
    public class MainWindowViewModel : ObservableObject
    {
        private readonly AsyncRelayCommand scanFolderCommand;
        private readonly ObservableCollection<WorkbookViewModel> workbooks;
        private readonly IWorkbookScannerBl businessLogic;
        private readonly IWindowService windowService;
        private readonly IWorkbook workbook;

        private string selectedFolder;
        private string scannedFolder;
        private bool showGrid;
        /// <summary>
        /// Cleared at the start of each scan, so the Close in GetWorkbooksAsync cannot reach an
        /// earlier scan's window.
        /// </summary>
        private WindowHandler? progressPopup;
        private bool isScanInProgress;

        public string SelectedFolder
        {
            get => selectedFolder;
            set
            {
                SetProperty(ref selectedFolder, value);
                // Re-evaluates CanExecute so the scan button follows the text; SetProperty alone
                // raises only PropertyChanged.
                scanFolderCommand.NotifyCanExecuteChanged();
            }
        }
        public bool ShowGrid
        {
            get => showGrid;
            set => SetProperty(ref showGrid, value);
        }

        public string ScannedFolder
        {
            get => scannedFolder;
            set => SetProperty(ref scannedFolder, value);
        }

        /// <summary>
        /// By default AsyncRelayCommand reports CanExecute as false while an execution is still
        /// running, so a second scan cannot start until the first returns.
        /// </summary>
        public IAsyncRelayCommand ScanFolderCommand => scanFolderCommand;

        public ReadOnlyObservableCollection<WorkbookViewModel> Workbooks { get; }
        public string Title { get; set; } = Resources.WindowTitle;

        public MainWindowViewModel(IWorkbookScannerBl businessLogic, IWindowService windowService, IWorkbook workbook)
        {
            scanFolderCommand = new AsyncRelayCommand(ScanSelectedFolderAsync, ScanSelectedFolderCanBeExecuted);
            workbooks = new ObservableCollection<WorkbookViewModel>();
            Workbooks = new ReadOnlyObservableCollection<WorkbookViewModel>(workbooks); // readonly wrapper around ObservableCollection because a list shouldn't be edited from the viewmodel not because of the binding
            this.businessLogic = businessLogic;
            this.windowService = windowService;
            this.workbook = workbook;
            selectedFolder = string.Empty;
            scannedFolder = string.Empty;
        }

        private async Task ScanSelectedFolderAsync()
        {
            // Set before the scan starts, so the heading shows the new folder even if the scan is
            // then cancelled.
            ScannedFolder = selectedFolder;
            progressPopup = null;

            // A new token source for every scan; the progress window's cancel action is the only
            // place that cancels it.
            CancellationTokenSource scanCancellationTokenSource = new CancellationTokenSource();
            // The task is started before the flag is checked, because GetWorkbooksAsync sets
            // isScanInProgress synchronously before it yields.
            Task<WorkbookScanResult> scanResultTask = GetWorkbooksAsync(scanCancellationTokenSource.Token);

            // The flag is still true unless GetWorkbooksAsync has already run to its end, so the
            // window opens for any scan still running at this point.
            if (isScanInProgress)
            {
                progressPopup = windowService.CreateModalProgressWindow(Resources.ScanningProgressPopupTitle, Resources.ScanningProgressPopupText, () => scanCancellationTokenSource.Cancel());
                progressPopup?.ShowDialog();
            }

            WorkbookScanResult scanResult;
            try
            {
                scanResult = await scanResultTask;
            }
            catch (OperationCanceledException)
            {
                // Cancel on the popup ends the scan; the grid keeps its previous results.
                return;
            }

            if (scanResult.MaxDirectoryCountReached)
            {
                windowService.ShowMessageBox(Resources.FolderNumberExceededLimitTitle, Resources.FolderNumberExceededLimitText);
            }

            // Inaccessible folders come first, then unauthorized ones. For example, one of each
            // gives a two-line message joined with Environment.NewLine.
            var restrictedFolders = scanResult.InaccessibleDirectories.Concat(scanResult.UnauthorizedAccessDirectories).ToList();
            if (restrictedFolders.Any())
            {
                string restrictedFoldersMessage = string.Join(Environment.NewLine, restrictedFolders);
                windowService.ShowAccessRestrictedPopUp(restrictedFoldersMessage);
            }
            // Runs only for scans that were not cancelled, after any popups.
            AddWorkbooks(scanResult);
        }

        private async Task<WorkbookScanResult> GetWorkbooksAsync(CancellationToken scanCancellationToken)
        {
            isScanInProgress = true;

            // Runs the scan off the UI thread so the progress window stays responsive; the lambda
            // reads selectedFolder when the task runs.
            WorkbookScanResult result = await Task.Run(() => businessLogic.Scan(selectedFolder, scanCancellationToken));

            // This is done to ensure that the dialog will not flash too quickly and will dismiss automatically after a second from the search complete
            TimeSpan oneSecond = TimeSpan.FromSeconds(1);
            // A cancel during this delay throws TaskCanceledException, which ScanSelectedFolderAsync
            // catches; the popup was already closed by its Cancel button.
            await Task.Delay((int)oneSecond.TotalMilliseconds, scanCancellationToken);
            // Reached only if the delay was not cancelled. The continuation resumes on the
            // captured UI context, so the popup is closed from there.
            isScanInProgress = false;
            progressPopup?.Close();

            return result;
        }

        private void AddWorkbooks(WorkbookScanResult scanResult)
        {
            // Clears first, so each scan replaces the previous rows instead of adding to them.
            workbooks.Clear();
            foreach (IxdeLiaWorkbook ixdeLiaWorkbook in scanResult.IxdeLiaWorkbooks)
            {
                // IsIxdeLiaWorkbook is not checked here. A readable workbook with zero documents
                // is skipped, while an unreadable one is listed as Unknown.
                if (ixdeLiaWorkbook.HasDocuments || ixdeLiaWorkbook.IsWorkbookInaccessible)
                {
                    var workbookNameWithPath = ixdeLiaWorkbook.Path;
                    var retentionType = GetRetentionType(ixdeLiaWorkbook);
                    // Splits the full path: C:\Docs\Book1.xlsx becomes the name Book1.xlsx and the
                    // path C:\Docs, which WorkbookViewModel joins again when opening.
                    workbooks.Add(new WorkbookViewModel(Path.GetFileName(workbookNameWithPath), Path.GetDirectoryName(workbookNameWithPath), retentionType, windowService, workbook));
                }
            }

            ShowGrid = true;
        }

        /// <summary>
        /// Together with the filter above, a row is Permanent only when the workbook was readable
        /// and has documents.
        /// </summary>
        private Domain.Enums.RetentionType GetRetentionType(IxdeLiaWorkbook ixdeLiaWorkbook)
        {
            if (ixdeLiaWorkbook.IsWorkbookInaccessible)
            {
                return Domain.Enums.RetentionType.Unknown;
            }
            return Domain.Enums.RetentionType.Permanent;
        }

        private bool ScanSelectedFolderCanBeExecuted()
        {
            return !string.IsNullOrWhiteSpace(SelectedFolder);
        }
    }
}
