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

        /// <summary>
        /// The form that hosts the explorer; the extensions of this stand-in need nothing from it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContainerControl Form { get; set; }

        public FileExplorerAssistant(IContainer container)
        {
            container?.Add(this);
        }

        /// <summary>
        /// Initializing the assistant initializes its extensions: they load once EndInit has been called.
        /// </summary>
        public void BeginInit()
        {
            foreach (TreeListExtension extension in Extensions)
            {
                extension.BeginInit();
            }
        }

        public void EndInit()
        {
            foreach (TreeListExtension extension in Extensions)
            {
                extension.EndInit();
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
