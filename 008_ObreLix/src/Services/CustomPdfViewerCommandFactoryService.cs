/*
 * Wraps another command factory and ignores which command the viewer asks for. Each request is
 * forwarded as PdfViewerCommandId.None, so the wrapped factory's None command is what the viewer
 * gets for every id.
 */
using DevExpress.XtraPdfViewer;

namespace ObreLix.Services
{
    /// <summary>
    /// Overrides an existing implementation of IPdfViewerCommandFactoryService in order to disable
    /// the viewer commands, such as Printing and Downloading.
    /// Reference: https://supportcenter.devexpress.com/ticket/details/t601895/need-clarification-on-how-to-use-the-ipdfviewercommandfactoryservice
    /// </summary>
    internal class CustomPdfViewerCommandFactoryService : IPdfViewerCommandFactoryService
    {
        readonly IPdfViewerCommandFactoryService service;
        readonly PdfViewer control;

        public CustomPdfViewerCommandFactoryService(PdfViewer control, IPdfViewerCommandFactoryService service)
        {
            // Guard throws on a null argument, so both fields are non-null once construction
            // finishes.
            DevExpress.Utils.Guard.ArgumentNotNull(control, "control");
            DevExpress.Utils.Guard.ArgumentNotNull(service, "service");

            this.control = control;
            this.service = service;
        }

        public DevExpress.XtraPdfViewer.Commands.PdfViewerCommand CreateCommand(DevExpress.XtraPdfViewer.Commands.PdfViewerCommandId commandId)
        {
            // Passing commandId through would return whatever command the wrapped factory builds
            // for that id, such as print or download.
            return service.CreateCommand(DevExpress.XtraPdfViewer.Commands.PdfViewerCommandId.None);
        }
    }
}
