using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace IxdeLia.WinForms.Controls.Example
{
    public static class Program
    {
        /// <summary>
        /// Without arguments shows the example form. With --selftest [folder] it sets the folder on
        /// the picker, picks its first subfolder in the tree, draws the separators into a bitmap
        /// (saved as snip.png in the folder) and exits 0, or 1 on the first failed check.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Any first argument other than --selftest shows the form. Extra arguments are then
            // ignored.
            if (args.Length == 0 || args[0] != "--selftest")
            {
                Application.Run(new ExampleForm());
                return 0;
            }
            try
            {
                // The folder is made absolute because the checks compare SelectedPath with this
                // exact string.
                string folder = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(Path.GetTempPath(), "WinFormsControlsExample");
                return SelfTest(folder);
            }
            catch (Exception ex)
            {
                // Every exception ends here as exit code 1, including a failed Check.
                Console.Error.WriteLine("FAIL: " + ex);
                return 1;
            }
        }

        private static int SelfTest(string folder)
        {
            // CreateDirectory does nothing if the folder already exists. A given folder must hold
            // only these two subfolders, because the later check expects exactly two.
            Directory.CreateDirectory(Path.Combine(folder, "Alpha"));
            Directory.CreateDirectory(Path.Combine(folder, "Beta"));
            using (var form = new ExampleForm())
            {
                string reported = null;
                form.FolderBrowser.SelectedPathChanged += (sender, path) => reported = path;
                form.Show();
                // This processes pending window messages after Show, before the picker is driven.
                Application.DoEvents();

                form.FolderBrowser.SetSelectedPath(folder);
                Check(form.FolderBrowser.SelectedPath == folder && reported == folder, "SetSelectedPath: " + form.FolderBrowser.SelectedPath);

                // The picker's tree is assumed to be its first child control. The cast throws
                // otherwise, which Main reports as a failure.
                var tree = (TreeView)form.FolderBrowser.Controls[0];
                TreeNode node = tree.SelectedNode;
                Check(node != null, "the set folder is selected in the tree");
                node.Expand();
                // Alpha is expected first, so Beta is always at index 1.
                Check(node.Nodes.Count == 2 && node.Nodes[0].Text == "Alpha", "subfolders listed: " + node.Nodes.Count);
                tree.SelectedNode = node.Nodes[1];
                // The selection check runs only after pending messages are processed.
                Application.DoEvents();
                string picked = Path.Combine(folder, "Beta");
                Check(form.FolderBrowser.SelectedPath == picked && reported == picked, "picked subfolder: " + reported);
                Console.WriteLine("Picked " + reported);
                form.Close();
            }

            using (var bitmap = new Bitmap(600, 300))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    ExampleForm.DrawSnip(graphics, bitmap.Size);
                }
                // Both samples take x = 100, between the lines' left end at 20 and the first
                // column at about 193. The y values are the header line (60) and the first row
                // line (140) drawn by DrawSnip.
                Color header = bitmap.GetPixel(100, 60), row = bitmap.GetPixel(100, 140);
                Check(header.R > 200 && header.G < 150, "header line is red: " + header);
                Check(row.R < 200 && row.B > row.G, "row line is purple: " + row);
                string png = Path.Combine(folder, "snip.png");
                bitmap.Save(png);
                Console.WriteLine("Drew " + png);
            }
            Console.WriteLine("OK");
            return 0;
        }

        /// <summary>
        /// This throws instead of returning, so the first failed check stops the test.
        /// </summary>
        private static void Check(bool condition, string what)
        {
            if (!condition)
            {
                throw new InvalidOperationException("check failed: " + what);
            }
        }
    }
}
