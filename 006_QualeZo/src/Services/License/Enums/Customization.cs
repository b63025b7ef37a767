/*
 * Lists license customizations, each with a display label in its Description attribute that
 * differs from the member name for several of them, such as "Text Recognition" for OCR.
 */
using System.ComponentModel;

namespace QualeZo.Services.License.Enums {
  /// <summary>
  /// Members take implicit values from 0 in declaration order, so inserting one renumbers every
  /// later member wherever the values are stored as numbers.
  /// </summary>
  public enum Customization {
    [Description("Advanced Reporting Automatically")]
    AdvancedReportingAutomatically,
    
    [Description("Citrix System")]
    CitrixSystem,

    [Description("Disable Table Snip Suggestions")]
    DisableTableSnipSuggestions,

    [Description("Embed JS Add-in")]
    EmbedJSAddin,

    [Description("Embed JS Add-in Automatically")]
    EmbedJSAddinAutomatically,

    [Description("Default to not Including PDFs in Workbooks")]
    DefaultIncludePDFsOff,
    
    [Description("BRASAFEN US")]
    BrasafenUs,

    /// <summary>
    /// Unlike the other labels, this description and the one for MultipleOverrideFonts end in a
    /// colon and a space.
    /// </summary>
    [Description("Max Cache Size (MB): ")]
    MaxCacheSize,

    [Description("Multiple Fonts: ")]
    MultipleOverrideFonts,
    
    [Description("No Featured Templates Document Matching")]
    NoFeaturedTemplatesDocumentMatching,

    [Description("No Featured Templates Form Extraction")]
    NoFeaturedTemplatesFormExtraction,

    [Description("No Learning Track")]
    NoLearningTrack,

    [Description("No Metrics")]
    NoMetrics,

    [Description("No Centralized Logging")]
    NoCentralizedLogging,

    [Description("No Paste Import")]
    NoPasteImport,

    [Description("Text Recognition")]
    OCR,

    [Description("Universal Text Recognition")]
    UniversalOCR,

    [Description("No PRIBEVIO Document Level Automation")]
    NoPRIBEVIODocumentLevelAutomation,

    /// <summary>
    /// The label names three scripts, which the member name leaves out.
    /// </summary>
    [Description("Document Intelligence OCR (Greek, Hebrew, and Arabic)")]
    DocumentIntelligenceOCR,

    [Description("Document Intelligence Table Detection")]
    DocumentIntelligenceTableDetection,

    [Description("Configure PRIBEVIO File Location")]
    ConfigurePRIBEVIOFileLocation
  }
}
