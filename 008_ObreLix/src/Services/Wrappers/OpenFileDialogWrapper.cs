/*
 * Every member forwards to one WinForms OpenFileDialog that is created with the wrapper. Settings
 * therefore persist across ShowDialog calls on the same instance, and FileName read after
 * ShowDialog holds the user's selection.
 */
using System.Windows.Forms;
using ObreLix.Interfaces;

namespace ObreLix.Services.Wrappers
{
    public class OpenFileDialogWrapper : IOpenFileDialog
    {
        private OpenFileDialog openFileDialog = new OpenFileDialog();

        /// <summary>
        /// Blocks until the user closes the dialog; the returned DialogResult tells whether a file
        /// was chosen.
        /// </summary>
        public DialogResult ShowDialog()
        {
            return openFileDialog.ShowDialog();
        }

        public string FileName
        {
            get { return openFileDialog.FileName; }
            set { openFileDialog.FileName = value; }
        }

        public bool RestoreDirectory
        {
            get { return openFileDialog.RestoreDirectory; }
            set { openFileDialog.RestoreDirectory = value; }
        }

        public string DefaultExt
        {
            get { return openFileDialog.DefaultExt; }
            set { openFileDialog.DefaultExt = value; }
        }

        public string Filter
        {
            get { return openFileDialog.Filter; }
            set { openFileDialog.Filter = value; }
        }

        public string InitialDirectory
        {
            get { return openFileDialog.InitialDirectory; }
            set { openFileDialog.InitialDirectory = value; }
        }
    }
}
