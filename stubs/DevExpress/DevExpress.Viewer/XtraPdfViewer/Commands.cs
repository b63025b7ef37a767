// Stand-in for DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService and DevExpress.XtraPdfViewer.Commands
// (PdfViewerCommand, PdfViewerCommandId). The viewer of this stand-in has no toolbar, printing or downloading, so
// its commands carry nothing; the factory is a service of the viewer that callers can replace, as 008 does.
using DevExpress.XtraPdfViewer.Commands;

namespace DevExpress.XtraPdfViewer
{
    public interface IPdfViewerCommandFactoryService
    {
        PdfViewerCommand CreateCommand(PdfViewerCommandId commandId);
    }

    internal class PdfViewerCommandFactoryService : IPdfViewerCommandFactoryService
    {
        public PdfViewerCommand CreateCommand(PdfViewerCommandId commandId)
        {
            return new PdfViewerCommand();
        }
    }
}

namespace DevExpress.XtraPdfViewer.Commands
{
    public enum PdfViewerCommandId
    {
        None
    }

    public class PdfViewerCommand
    {
    }
}
