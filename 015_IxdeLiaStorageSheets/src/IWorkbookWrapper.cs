/*
 * Abstracts a workbook for the storage layer: checking for worksheets and getting or creating them
 * (optionally hidden), reading the workbook's name and paths, saving in three ways, and reading,
 * replacing or deleting custom XML selected by namespace.
 */
namespace IxdeLia.Storage.Sheets
{
    public interface IWorkbookWrapper
    {
        bool IsProtectedStructure { get; }

        bool WorksheetExists(string name);
        bool AllHiddenSheetsExist();

        IWorksheetWrapper GetOrCreateWorksheet(string worksheetName, bool hide);

        System.Threading.Tasks.Task<IWorksheetWrapper> GetOrCreateWorksheetAsync(string worksheetName, bool hide);

        IWorksheetWrapper GetWorksheetByName(string name);

        string GetWorkbookPath(bool tryToConvertToLocalPaths = true);

        string GetWorkbookName();

        string GetWorkbookFullName(bool tryToConvertToLocalPaths = true);

        void Save();

        void SaveAs(string fullFilePath);

        void SaveCopyAs(string fullFilePath);

        bool SetCustomXML(string xml, string namespaceToClear);

        bool DeleteCustomXMLInSpecificNamespace(string namespaceToClear);

        string GetCustomXML(string customXmlNamespace);
    }
}
