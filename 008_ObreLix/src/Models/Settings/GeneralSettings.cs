
/*
 * Application-wide defaults: a file-dialog filter string, an autosave interval and a fixed
 * identifier string, all of them settable.
 */
namespace ObreLix.Models.Settings
{
    public class GeneralSettings
    {
        public string SupportedFileTypes { get; set; } = "Documents |*.pdf;*.doc;*.docx";

        public int AutosavingInterval { get; set; } = 60000;

        public string ApplicationSemaphore { get; set; } = "dc2145a7-8e98-4cf3-81e0-dcc2ddfff94e";
    }
}
