/*
 * Search pattern and directory cap that FileCrawler hands to the directory walk.
 */
namespace IxdeLia.WorkbookScanner.Models
{
    public static class Constants
    {
        public const string ExcelFileSearchPattern = "*.xls?";
        public const int MaxDirectoriesToSearch = 300;
    }
}
