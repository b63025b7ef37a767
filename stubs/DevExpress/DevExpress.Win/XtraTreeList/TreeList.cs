// Stand-in for DevExpress.XtraTreeList.TreeList (DevExpress WinForms, not served): a plain WinForms TreeView.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// Tree control that a <see cref="XtraDialogs.FileExplorerExtensions.TreeListExtension"/> fills with folders.
    /// </summary>
    public class TreeList : TreeView, ISupportInitialize
    {
        public TreeList()
        {
            HideSelection = false;
        }

        public void BeginInit()
        {
            BeginUpdate();
        }

        public void EndInit()
        {
            EndUpdate();
        }
    }
}
