using System.Windows;
using System.Windows.Controls;
using IxdeLia.SuralinkIntegration.Services;

namespace IxdeLia.SuralinkIntegration.Example
{
    /// <summary>
    /// Opens the SuraLink window on the host's parts and lists the files that ResultEvent hands back.
    /// </summary>
    public class ExampleWindow : Window
    {
        public ExampleWindow(ISuralinkDependencyProvider host)
        {
            Title = "IxdeLia.SuralinkIntegration example";
            Width = 640;
            Height = 400;
            var files = new ListBox();
            var open = new Button { Content = "Open SuraLink", Margin = new Thickness(8) };
            // Start builds a new window each time: a closed window cannot be shown again.
            open.Click += (sender, e) => SuralinkIntegration.Start(host).ShowDialog();
            SuralinkIntegration.ResultEvent += (sender, result) =>
            {
                result.DownloadedFiles?.ForEach(file => files.Items.Add(file.FilePath));
                result.FailedFileDownloads?.ForEach(name => files.Items.Add("failed: " + name));
            };
            DockPanel.SetDock(open, Dock.Top);
            Content = new DockPanel { Children = { open, files } };
        }
    }
}
