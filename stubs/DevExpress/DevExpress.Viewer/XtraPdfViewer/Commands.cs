// Stand-in for DevExpress.XtraPdfViewer.IPdfViewerCommandFactoryService and DevExpress.XtraPdfViewer.Commands
// (PdfViewerCommand, PdfViewerCommandId): the viewer builds its commands through this replaceable service.
using DevExpress.XtraPdfViewer.Commands;

namespace DevExpress.XtraPdfViewer
{
    public interface IPdfViewerCommandFactoryService
    {
        PdfViewerCommand CreateCommand(PdfViewerCommandId commandId);
    }

    internal class PdfViewerCommandFactoryService : IPdfViewerCommandFactoryService
    {
        private readonly PdfViewer viewer;

        public PdfViewerCommandFactoryService(PdfViewer viewer)
        {
            this.viewer = viewer;
        }

        public PdfViewerCommand CreateCommand(PdfViewerCommandId commandId)
        {
            return new PdfViewerCommand(viewer, commandId);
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
        public PdfViewerCommand(PdfViewer control, PdfViewerCommandId id)
        {
            Control = control;
            Id = id;
        }

        public PdfViewer Control { get; }

        public PdfViewerCommandId Id { get; }
    }
}
