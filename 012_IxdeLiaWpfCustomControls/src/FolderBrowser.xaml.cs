/*
 * Wraps the inner WinFormsFolderBrowser element and mirrors its selected path into the
 * SelectedPath dependency property so WPF bindings can read it. The constructor copies the initial
 * path and then keeps it current through SelectedPathChanged.
 */
namespace IxdeLia.Wpf.CustomControls;

using System.Windows;
using System.Windows.Controls;

public partial class FolderBrowser : UserControl
{
    public static readonly DependencyProperty SelectedPathProperty =
        DependencyProperty.Register(
            nameof(SelectedPath), 
            typeof(string), 
            typeof(FolderBrowser), 
            new UIPropertyMetadata(string.Empty)
        );
    
    public string SelectedPath
    {
        get => (string) GetValue(SelectedPathProperty);
        set => SetValue(SelectedPathProperty, value);
    }
    
    public FolderBrowser()
    {
        InitializeComponent();
        SelectedPath = WinFormsFolderBrowser.SelectedPath;
        
        WinFormsFolderBrowser.SelectedPathChanged += OnSelectedItemChanged;
    }

    void OnSelectedItemChanged(object? sender, string selectedPath)
    {
        SelectedPath = selectedPath;
    }

    /// <summary>
    /// Writing SelectedPath only changes this property; this method is the route that hands a path
    /// to the inner browser.
    /// </summary>
    public void SetSelectedPath(string path)
    {
        WinFormsFolderBrowser.SetSelectedPath(path);
    }
}
