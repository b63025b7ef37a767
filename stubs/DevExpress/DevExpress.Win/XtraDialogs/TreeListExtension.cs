// Stand-in for DevExpress.XtraDialogs.FileExplorerExtensions.TreeListExtension (DevExpress WinForms, not served).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraTreeList;

namespace DevExpress.XtraDialogs.FileExplorerExtensions
{
    /// <summary>
    /// Shows a folder tree in a <see cref="TreeList"/>: the root nodes' folders at the top,
    /// subfolders read when a node is expanded, and the selected folder as the current path.
    /// </summary>
    public class TreeListExtension : Component, ISupportInitialize
    {
        private static readonly StringComparison PathComparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        private TreeList control;
        private bool initializing;

        public TreeList Control
        {
            get => control;
            set
            {
                if (control != null)
                {
                    control.BeforeExpand -= OnBeforeExpand;
                    control.AfterSelect -= OnAfterSelect;
                }
                control = value;
                if (control != null)
                {
                    control.BeforeExpand += OnBeforeExpand;
                    control.AfterSelect += OnAfterSelect;
                }
            }
        }

        /// <summary>
        /// Size of the node icons; the plain tree of this stand-in draws none.
        /// </summary>
        public Size IconSize { get; set; }
        public List<EnvironmentSpecialFolderNode> RootNodes { get; } = new List<EnvironmentSpecialFolderNode>();
        public bool AutoExpandToCurrent { get; set; }
        public string CurrentPath { get; private set; }

        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;

        /// <summary>
        /// Holds off filling the tree until EndInit, once Control and RootNodes are set.
        /// </summary>
        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
            Load();
        }

        /// <summary>
        /// Fills the tree with the root nodes' folders; does nothing while initializing or when it is already filled.
        /// </summary>
        private void Load()
        {
            if (initializing || control == null || control.Nodes.Count > 0)
            {
                return;
            }
            foreach (EnvironmentSpecialFolderNode root in RootNodes)
            {
                foreach (FileExplorerItem item in root.GetItems())
                {
                    control.Nodes.Add(CreateNode(item));
                }
            }
        }

        /// <summary>
        /// Selects the folder at the given path, opening the nodes above it; an existing folder
        /// outside the tree still becomes the current path.
        /// </summary>
        public void SetCurrentPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            string fullPath = Path.GetFullPath(path);
            Load();
            TreeNode node = FindNode(fullPath);
            if (node == null)
            {
                SetCurrent(new FileExplorerItem(fullPath));
                return;
            }
            control.SelectedNode = node;
            if (AutoExpandToCurrent)
            {
                node.EnsureVisible();
            }
            if (!string.Equals(CurrentPath, ((FileExplorerItem)node.Tag).FullPath, PathComparison))
            {
                SetCurrent((FileExplorerItem)node.Tag);
            }
        }

        private TreeNode FindNode(string fullPath)
        {
            TreeNode best = null;
            if (control == null)
            {
                return null;
            }
            foreach (TreeNode root in control.Nodes)
            {
                string rootPath = ((FileExplorerItem)root.Tag).FullPath;
                if (IsUnder(fullPath, rootPath) && (best == null || rootPath.Length > ((FileExplorerItem)best.Tag).FullPath.Length))
                {
                    best = root;
                }
            }
            TreeNode node = best;
            while (node != null && !string.Equals(Trim(((FileExplorerItem)node.Tag).FullPath), Trim(fullPath), PathComparison))
            {
                Fill(node);
                TreeNode next = null;
                foreach (TreeNode child in node.Nodes)
                {
                    if (child.Tag is FileExplorerItem item && IsUnder(fullPath, item.FullPath))
                    {
                        next = child;
                        break;
                    }
                }
                node = next;
            }
            return node;
        }

        private static bool IsUnder(string path, string folder)
        {
            string trimmedFolder = Trim(folder);
            return string.Equals(Trim(path), trimmedFolder, PathComparison)
                || Trim(path).StartsWith(trimmedFolder + Path.DirectorySeparatorChar, PathComparison);
        }

        private static string Trim(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static TreeNode CreateNode(FileExplorerItem item)
        {
            var node = new TreeNode(item.DisplayName) { Tag = item };
            // A placeholder child shows the expand mark until the subfolders are read.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        private static void Fill(TreeNode node)
        {
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
            {
                return;
            }
            node.Nodes.Clear();
            string[] folders;
            try
            {
                folders = Directory.GetDirectories(((FileExplorerItem)node.Tag).FullPath);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return;
            }
            Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
            foreach (string folder in folders)
            {
                node.Nodes.Add(CreateNode(new FileExplorerItem(folder)));
            }
        }

        private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            Fill(e.Node);
        }

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            SetCurrent(e.Node?.Tag as FileExplorerItem);
        }

        private void SetCurrent(FileExplorerItem item)
        {
            CurrentPath = item?.FullPath;
            CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(item));
        }
    }
}
