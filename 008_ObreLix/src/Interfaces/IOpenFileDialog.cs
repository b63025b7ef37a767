/*
 * Mirrors a subset of OpenFileDialog members: showing it, and its file name, filter, extension and
 * directory settings.
 */
using System.Windows.Forms;

namespace ObreLix.Interfaces;

public interface IOpenFileDialog
{
    DialogResult ShowDialog();

    string FileName { get; set; }

    bool RestoreDirectory { get; set; }

    string DefaultExt { get; set; }

    string Filter { get; set; }

    string InitialDirectory { get; set; }
}
