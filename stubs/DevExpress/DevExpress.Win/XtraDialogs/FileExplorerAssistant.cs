// Stand-in for DevExpress.XtraDialogs.FileExplorerAssistant (DevExpress WinForms, not served).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraDialogs.FileExplorerExtensions;

namespace DevExpress.XtraDialogs
{
    /// <summary>
    /// Component that owns the file-explorer extensions of a container control and loads them once
    /// the designer code has set them up.
    /// </summary>
    public class FileExplorerAssistant : Component, ISupportInitialize
    {
        public Collection<TreeListExtension> Extensions { get; } = new Collection<TreeListExtension>();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContainerControl Form { get; set; }

        public FileExplorerAssistant(IContainer container)
        {
            container?.Add(this);
        }

        public void BeginInit()
        {
            // Extensions are only loaded in EndInit, once all their settings are made.
        }

        public void EndInit()
        {
            foreach (TreeListExtension extension in Extensions)
            {
                extension.Load();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (TreeListExtension extension in Extensions)
                {
                    extension.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
