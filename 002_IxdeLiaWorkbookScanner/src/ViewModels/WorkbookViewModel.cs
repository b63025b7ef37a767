/*
 * One row of the workbook grid: the file name, its folder, its retention type, and an open
 * command. Open joins the folder and name again, passes the full path to IWorkbook, and turns any
 * exception into a message box.
 */
using IxdeLia.Domain.Enums;
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.Properties;
using System;
using System.IO;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace IxdeLia.WorkbookScanner.ViewModels
{
    public class WorkbookViewModel
    {
        private readonly IWindowService windowService;
        private readonly IWorkbook workbook;

        public string Name { get; }
        /// <summary>
        /// Holds the containing directory, not the full file path.
        /// </summary>
        public string Path { get; }

        public RetentionType RetentionType { get; }

        public ICommand OpenCommand { get; }

        public WorkbookViewModel(string name, string path, RetentionType retentionType, IWindowService windowService, IWorkbook workbook)
        {
            Name = name;
            Path = path;
            RetentionType = retentionType;
            OpenCommand = new RelayCommand(Open);
            this.windowService = windowService;
            this.workbook = workbook;
        }

        private void Open()
        {
            try
            {
                // Path.Combine adds a separator where needed: C:\Docs and Book1.xlsx give
                // C:\Docs\Book1.xlsx.
                var nameWithPath = System.IO.Path.Combine(Path, Name);
                workbook.OpenInNewWindow(nameWithPath);
            }
            catch (Exception)
            {
                windowService.ShowMessageBox(Resources.CannotOpenWorkbookTitle, Resources.CannotOpenWorkbookText);
            }
        }
    }
}
