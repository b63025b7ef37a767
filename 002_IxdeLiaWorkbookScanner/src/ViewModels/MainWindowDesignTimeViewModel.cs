/*
 * Holds fixed sample values that mirror the main view model's bindable properties: two folders, a
 * visible grid and two workbook rows. No services stand behind it, and it is not registered in
 * App's container.
 */
using System.Collections.Generic;
using IxdeLia.Domain.Enums;

namespace IxdeLia.WorkbookScanner.ViewModels
{
    internal class MainWindowDesignTimeViewModel
    {
        public string SelectedFolder { get; set; } = @"C:\";
        public bool ShowGrid { get; set; } = true;

        public string ScannedFolder { get; set; } = @"C:\Users\User\Documents";

        public List<WorkbookViewModel> Workbooks { get; set; } = new()
        {
            new WorkbookViewModel(@"C:\Users\User\Documents", "Book1.xlsx", RetentionType.Permanent, null, null),
            new WorkbookViewModel(@"C:\Users\User\Documents", "Book2.xlsx", RetentionType.Unknown, null, null)
        };
    }
}
