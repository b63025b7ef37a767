/*
 * Hosts the sign-in page in WebView2. After the first render it creates the browser, sends every
 * web resource request to the view model's command, and navigates to the view model's Url. On
 * closing it stops the browser, blanks the page and calls the view model's Close.
 */
using ObreLix.Resources.CustomComponents;
using ObreLix.UMS.ViewModels;
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ObreLix.UMS.Views
{
    /// <summary>
    /// Interaction logic for LoginWebView.xaml
    /// </summary>
    public partial class LoginWebView : CenterChildWindow
    {
        private Microsoft.Web.WebView2.Wpf.WebView2 webView2 = null;

        private LoginWebViewViewModel LoginWebViewModel => (LoginWebViewViewModel)DataContext;

        public LoginWebView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Once the window is rendered, initialize WebView2 and go to the Login URL.
        /// </summary>
        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            webView2 = new Microsoft.Web.WebView2.Wpf.WebView2();
            DockPanel.Children.Add(webView2);
            // App.WorkingFolder is passed as the browser's user data folder.
            var webView2Environment = await CoreWebView2Environment.CreateAsync(null, App.WorkingFolder);
            await webView2.EnsureCoreWebView2Async(webView2Environment);
            // The "*" filter with all resource contexts raises the event for every request. The
            // handler is attached before Source is set, so the first navigation is seen as well.
            webView2.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            webView2.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

            // Url is read twice here and each read renews the expected state; the URL from the
            // second read is the one navigated to.
            if (LoginWebViewModel?.Url != null)
            {
                webView2.Source = new Uri(LoginWebViewModel?.Url);
            }
        }

        /// <summary>
        /// Passes each requested URI to the view model and closes the window if the command cannot execute.
        /// </summary>
        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            string uri = e.Request.Uri;

            if (!(this.DataContext is LoginWebViewViewModel vm))
            {
                return;
            }

            if (!vm.OnWebResourceRequestedCommand.CanExecute(uri))
            {
                Close();
            }

            vm.OnWebResourceRequestedCommand.Execute(uri);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (webView2?.CoreWebView2 != null)
            {
                webView2.CoreWebView2.Stop();
                webView2.CoreWebView2.Navigate("about:blank");
            }

            LoginWebViewModel?.Close();
        }
    }
}
