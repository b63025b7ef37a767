/*
 * Lists licensed features by display name, and ILicenseValidationService checks each one through
 * its IsEnabled, IsReadOnlyOrEnabled and IsNotFound overloads for Feature.
 */
using System.ComponentModel;

namespace QualeZo.Services.License.Enums {
  /// <summary>
  /// Descriptions are the display names; several differ from the member names, such as "PRIBEVIO" for
  /// FinancialStatementSuite.
  /// </summary>
  public enum Feature {
    /// <summary>
    /// Values are implicit and follow declaration order, so adding a member anywhere but the end
    /// shifts the number of every member after it.
    /// </summary>
    [Description("Advanced Document Management")]
    AdvancedDocumentManagement,
    
    [Description("Company Templates")]
    CompanyTemplates,

    [Description("Contract Extraction")]
    ContractExtraction,

    [Description("Document Management")]
    DocumentManagement,

    [Description("Document Matching")]
    DocumentMatching,

    [Description("Document Viewer")]
    DocumentViewer,

    [Description("PRIBEVIO")]
    FinancialStatementSuite,

    [Description("Find All Sums")]
    FindAllSums,

    [Description("Form Extraction")]
    FormExtraction,

    [Description("Invoice Extraction")]
    InvoiceExtraction,

    [Description("Manual Snip")]
    ManualSnip,

    [Description("Preview OCR")]
    PreviewOCR,

    [Description("Receipt Extraction")]
    ReceiptExtraction,

    [Description("Table Snip")]
    TableSnip,

    [Description("Version Comparison")]
    VersionComparison,

    [Description("Workbook Full Path Name")]
    WorkbookFullPathName,
    /// <summary>
    /// WebSnip and DocuMine keep the member name as their label, while SuralinkIntegration only
    /// gains a space.
    /// </summary>
    [Description("WebSnip")]
    WebSnip,
    [Description("Advanced Extraction")]
    AdvancedExtraction,
    [Description("DocuMine")]
    DocuMine,
    [Description("Document Deletion")]
    DocumentDeletion,
    [Description("Suralink Integration")]
    SuralinkIntegration
  }
}
