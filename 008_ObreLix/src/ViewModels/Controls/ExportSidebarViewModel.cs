/*
 * Backs the export sidebar: it holds the export options and runs the PDF export when
 * ExportPdfCommand executes. ExportToPdf takes the active version and builds a suggested file name
 * from its current-year document. It then asks the window service for a save path and hands the
 * path, AddComments and ExportFindings to the export service. Failures are logged and shown in a
 * message box. ExportAllTickmarks and ExportFindings exclude each other.
 */
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using ObreLix.ViewModels.Dialog;
using ObreLix.Views.Dialog;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.IO;
using System.Linq;
using IRelayCommand = CommunityToolkit.Mvvm.Input.IRelayCommand;
using ResourcePRIBEVIO = QualeZo.Resources.PRIBEVIOResources;

namespace ObreLix.ViewModels.Controls
{
    public class ExportSidebarViewModel : ObservableObject
    {
        private bool addComment;
        private readonly IWindowService windowService;
        private readonly IExportService exportService;
        private readonly IVersionService versionService;
        private readonly ILogger logger;
        private readonly IFSSMetricLogger metricLogger;
        private IRelayCommand exportPdfCommand;
        private bool exportAllTickmarks;
        private bool exportFindings;
        public bool AddComments
        {
            get => addComment;
            set
            {
                _ = SetProperty(ref addComment, value);
            }
        }
        /// <summary>
        /// Created on first access and reused after that, so bindings always get the same command
        /// instance.
        /// </summary>
        public IRelayCommand ExportPdfCommand => exportPdfCommand ?? (exportPdfCommand = new RelayCommand(ExportToPdf));

        public bool ExportAllTickmarks
        {
            get => exportAllTickmarks;
            set
            {
                // Turning one option on clears the other, but turning one off leaves the other
                // alone, so both can be false. The nested setter sees the caller's field still
                // unset, so the calls do not loop.
                if (ExportFindings && value) { ExportFindings = false; }
                _ = SetProperty(ref exportAllTickmarks, value);
            }
        }
        public bool ExportFindings
        {
            get => exportFindings;
            set
            {
                if (ExportAllTickmarks && value) { ExportAllTickmarks = false; }
                _ = SetProperty(ref exportFindings, value);
            }
        }
        public ExportSidebarViewModel(IWindowService windowService, IVersionService versionService, IExportService exportService, ILogger logger, IFSSMetricLogger metricLogger)
        {
            this.windowService = windowService;
            this.versionService = versionService;
            this.logger = logger;
            this.metricLogger = metricLogger;
            this.exportService = exportService;
            // The starting state has all tickmarks selected, ExportFindings false and comments
            // included.
            ExportAllTickmarks = true;
            AddComments = true;
        }
        private void ExportToPdf()
        {
            var version = versionService.GetActiveVersion();
            string reviewedName = GetReviewedName(version);

            // If the user cancels the save dialog, the method returns without exporting, logging
            // or recording a metric.
            if (!windowService.TrySelectSavePath(reviewedName, ".pdf", "PDF documents (.pdf)|*.pdf", out string pdfPath))
            {
                return;
            }


            try
            {
                // Only ExportFindings reaches the export service; the all-tickmarks choice is the
                // case where that flag is false.
                exportService.ExportAndOpen(version, pdfPath, AddComments, ExportFindings);
                // The export metric is recorded only after ExportAndOpen returns without throwing.
                metricLogger?.LogExport();
                logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(ExportToPdf)} action."));
            }
            catch (IOException ioException)
            {
                // IOException is caught before the general handler, so file problems are logged as
                // warnings and get the IO-specific message.
                logger?.Log(new LogEntry(LoggingEventType.Warning, $"Error occurred during execution of ${nameof(ExportToPdf)}", ioException));
                _ = windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.Export_IO_Error_Message, true), false);
            }
            catch (Exception exception)
            {
                // Any other exception is logged at error level and shows the generic error
                // message.
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(ExportToPdf)}", exception));
                _ = windowService.ShowDialogWindow<MessageBoxWindow>(new MessageBoxWindowViewModel(Properties.Resources.ErrorGlobalException, true), false);
            }

        }
        /// <summary>
        /// Removes the display name's extension and appends the reviewed-document resource text.
        /// Example: "Report.pdf" has a 4-character extension, so "Report" plus a space plus the
        /// text is returned. A name without an extension keeps all of its characters. Only the last
        /// extension is removed, so "a.tar.gz" keeps "a.tar". A null or empty name gives an empty
        /// string.
        /// </summary>
        public string GetReviewedName(PRIBEVIOVersion version)
        {
            if (!string.IsNullOrEmpty(version.CurrentYearDocument.DisplayName))
            {
                int extensionLength = Path.GetExtension(version.CurrentYearDocument.DisplayName).Count();
                if (extensionLength > 0)
                {
                    return version.CurrentYearDocument.DisplayName.Substring(0, version.CurrentYearDocument.DisplayName.Length - extensionLength) + " " + ResourcePRIBEVIO.Export_MarkDocumentAsReviewed;
                }
                else
                {
                    return version.CurrentYearDocument.DisplayName + " " + ResourcePRIBEVIO.Export_MarkDocumentAsReviewed;
                }
            }
            return string.Empty;
        }


    }
}
