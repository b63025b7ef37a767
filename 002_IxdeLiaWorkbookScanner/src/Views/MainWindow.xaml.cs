/*
 * Code-behind for the main window: it uses the injected view model as DataContext and lets App
 * preselect a folder given on the command line.
 */
using IxdeLia.WorkbookScanner.Core.Helpers.Interfaces;
using IxdeLia.WorkbookScanner.ViewModels;
using System.Windows;

namespace IxdeLia.WorkbookScanner.Views;

public partial class MainWindow : Window
{
    private readonly IDirectoryOperations directoryOperations;
    public MainWindow(IDirectoryOperations directoryOperations, MainWindowViewModel viewModel)
    {
        this.directoryOperations = directoryOperations;
        InitializeComponent();
        // Assigned after InitializeComponent, so the XAML bindings resolve against the view model
        // once it is set.
        DataContext = viewModel;
    }

    public void SetSelectedPath(string path)
    {
        // A path that is not a valid directory is ignored without notice, and the folder browser
        // keeps its current selection.
        if (directoryOperations.IsValidDirectory(path))
        {
            FolderBrowser.SetSelectedPath(path);
        }
    }
}
