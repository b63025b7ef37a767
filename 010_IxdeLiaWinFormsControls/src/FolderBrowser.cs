/*
 * Turns a DevExpress tree list, tied through a file-explorer assistant to a special-folder root
 * node, into a folder picker. SelectedPath reads the tree's current path, SetSelectedPath moves
 * it, and every change of the current item is raised as SelectedPathChanged with the new full
 * path.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraDialogs;
using DevExpress.XtraDialogs.FileExplorerExtensions;

namespace IxdeLia.WinForms.Controls
{
    public partial class FolderBrowser : UserControl
    {
        public event EventHandler<string> SelectedPathChanged;
        public string SelectedPath { get { return treeListExtension.CurrentPath; } }

        public FolderBrowser()
        {
            InitializeComponent();
            treeListExtension.AutoExpandToCurrent = true;
            treeListExtension.CurrentItemChanged += TreeListExtension_CurrentItemChanged;
        }

        private void TreeListExtension_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // When the new current item is null, subscribers get a null path rather than an
            // exception.
            SelectedPathChanged?.Invoke(this, e.CurrentItem?.FullPath);
        }

        public void SetSelectedPath(string path)
        {
            treeListExtension.SetCurrentPath(path);
        }
    }
}
