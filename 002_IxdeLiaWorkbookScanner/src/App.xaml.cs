/*
 * Sets up and starts the application. The constructor builds one service container in which every
 * service is a singleton, then hooks the AppDomain's unhandled-exception event. OnStartup resolves
 * the main window, which pulls in its view model and the scanning services through constructor
 * injection. If a first command-line argument is given, it preselects a folder. Startup failures
 * and unhandled exceptions are logged and then end the application.
 */
using IxdeLia.WorkbookScanner.Core;
using IxdeLia.WorkbookScanner.Core.Helpers.Implementations;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.Core.Logging.Implementations;
using IxdeLia.WorkbookScanner.Core.Logging.Interfaces;
using IxdeLia.WorkbookScanner.Core.Search.Implementations;
using IxdeLia.WorkbookScanner.Core.Search.Interfaces;
using IxdeLia.WorkbookScanner.Views;
using IxdeLia.WorkbookScanner.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO.Abstractions;
using IxdeLia.OpenXml.Interfaces;
using IxdeLia.OpenXml.Implementations;

namespace IxdeLia.WorkbookScanner
{
    public partial class App : Application
    {
        /// <summary>
        /// Static so the exception handlers can reach the logger; it is assigned once in the
        /// constructor, before OnStartup reads it.
        /// </summary>
        private static ServiceProvider ServiceProvider { get; set; }

        public App()
        {
            // The logger is built by hand and registered as a ready instance, so Initialize runs
            // once, before any service can log through it.
            var log4NetLogger = new Log4NetLogger();
            log4NetLogger.Initialize();
            ILogger logger = log4NetLogger;
            // BuildServiceProvider creates no services yet. The singleton graph is built on the
            // first GetRequiredService call in OnStartup, and from then on MainWindow, its view
            // model and their dependencies keep one instance each for the life of the process.
            ServiceProvider = new ServiceCollection()
                             .AddSingleton<ILogger>(logger)
                             .AddSingleton<IFileSystem, FileSystem>()
                             .AddSingleton<IDirectoryOperations, DirectoryOperations>()
                             .AddSingleton<IFileCrawler, FileCrawler>()
                             .AddSingleton<ISpreadsheetDocumentWrapper, SpreadsheetDocumentWrapper>()
                             .AddSingleton<IOpenXmlOperations, OpenXmlOperations>()
                             .AddSingleton<IWorkbookReader, OpenXmlReader>()
                             .AddSingleton<IIxdeLiaWorkbookReader, IxdeLiaWorkbookReader>()
                             .AddSingleton<IWindowService, WindowService>()
                             .AddSingleton<IWorkbookScannerBl, WorkbookScannerBl>()
                             .AddSingleton<IWorkbook, FileSystemWorkbook>()
                             .AddSingleton<MainWindowViewModel>()
                             .AddSingleton<MainWindow>()
                             .BuildServiceProvider();

            // Handles exceptions reaching the AppDomain from any thread, passing the event's name
            // along as context for the log entry.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Application_UnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Resolving the window constructs the whole graph, so a failure in any injected
                // constructor lands in the catch below.
                var mainWindow = ServiceProvider.GetRequiredService<MainWindow>();

                if (e.Args.Length != 0)
                {
                    // Only the first argument is used; blank values are skipped here, and
                    // MainWindow also ignores paths that are not valid directories.
                    var path = e.Args.Skip(0).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        mainWindow.SetSelectedPath(path);
                    }
                }

                mainWindow.Show();
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                // GetService with ?. keeps this handler from throwing again if the logger cannot
                // be resolved.
                ServiceProvider.GetService<ILogger>()?.Log(new LogEntry(LoggingEventType.Error, "Error while starting application", ex));
                Shutdown();
            }
        }

        private void Application_UnhandledException(Exception exception, string message)
        {
            // Invoke runs the message box on the UI thread, because the AppDomain event can fire
            // on a worker thread. Invoke waits until the call returns, so the log entry and the
            // shutdown come after the box.
            Dispatcher.Invoke(() =>
            {
                MessageBox.Show(IxdeLia.WorkbookScanner.Properties.Resources.ErrorGlobalException);
            });
            ServiceProvider.GetService<ILogger>()?.Log(new LogEntry(LoggingEventType.Fatal, $"Unhandled exception occured in {message}", exception));
            Shutdown();
        }
    }
}
