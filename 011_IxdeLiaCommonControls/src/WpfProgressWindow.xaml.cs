/*
 * Runs a progress dialog whose message and bar value can be updated from any thread, with an
 * optional cancel button and a minimum display time. ProgressChanged has the (sender, value) shape
 * of an event handler and marshals each DialogProgress onto the UI thread. Loaded records when the
 * window appeared, and CloseWithWait uses that time so the window stays open for at least
 * MINIMUM_SHOW_TIME_MS. Clicking cancel runs CancelCommand, disables the button and shows
 * CancellationMessage.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using log4net;
using IxdeLia.Wpf.Common.Helpers;
using IxdeLia.Wpf.CustomControls;
using IxdeLia.CommonControls.Progress;

namespace IxdeLia.CommonControls
{
    public partial class WpfProgressWindow : IxdeLiaDialog
    {
        /// <summary>
        /// Defaults to true; each change runs OnCancellableChanged, which shows or collapses
        /// ButtonGrid to match.
        /// </summary>
        public static readonly DependencyProperty CancellableProperty = DependencyProperty.Register("Cancellable", typeof(bool), typeof(WpfProgressWindow), new PropertyMetadata(true, OnCancellableChanged));
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(WpfProgressWindow), new PropertyMetadata(Properties.Resources.InProgress));
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(System.Windows.Input.ICommand), typeof(WpfProgressWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty CancellationMessageProperty = DependencyProperty.Register("CancellationMessage", typeof(string), typeof(WpfProgressWindow), new PropertyMetadata(Properties.Resources.CancellingOperation));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(WpfProgressWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(WpfProgressWindow), new PropertyMetadata("Cancel"));
        public static readonly DependencyProperty CurrentProgressProperty = DependencyProperty.Register("CurrentProgress", typeof(double), typeof(WpfProgressWindow), new PropertyMetadata(0.0));
        public static readonly DependencyProperty NoProgressValueProperty = DependencyProperty.Register("NoProgressValue", typeof(bool), typeof(WpfProgressWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty MaximumProgressProperty = DependencyProperty.Register("MaximumProgress", typeof(int), typeof(WpfProgressWindow), new PropertyMetadata(100));

        public const int TEXT_BLOCK_BETWEEN_MARGIN = 8;
        /// <summary>
        /// In milliseconds; CloseWithWait keeps the window open at least this long after Loaded
        /// fired.
        /// </summary>
        public const int MINIMUM_SHOW_TIME_MS = 1000;
        /// <summary>
        /// Set by OnLoaded; CloseWithWait measures the elapsed time from it.
        /// </summary>
        private DateTimeOffset loadedTime;
        private readonly ILog logger;
        public int MaximumProgress
        {
            get { return (int)GetValue(MaximumProgressProperty); }
            set { SetValue(MaximumProgressProperty, value); }
        }
        public double CurrentProgress
        {
            get { return (double)GetValue(CurrentProgressProperty); }
            set { SetValue(CurrentProgressProperty, value); }
        }
        public bool NoProgressValue
        {
            get { return (bool)GetValue(NoProgressValueProperty); }
            set { SetValue(NoProgressValueProperty, value); }
        }
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public string CancellationMessage
        {
            get { return (string)GetValue(CancellationMessageProperty); }
            set { SetValue(CancellationMessageProperty, value); }
        }
        public System.Windows.Input.ICommand CancelCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        public bool Cancellable
        {
            get { return (bool)GetValue(CancellableProperty); }
            set { SetValue(CancellableProperty, value); }
        }
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public WpfProgressWindow(ILog logger)
        {
            InitializeComponent();
            // Subscribed here so loadedTime is stamped when the window is first shown.
            this.Loaded += OnLoaded;
            this.logger = logger;
        }

        /// <summary>
        /// Callable from a worker thread: Dispatcher.Invoke blocks the caller until both properties
        /// are set on the UI thread. The sender argument d is ignored.
        /// </summary>
        public void ProgressChanged(object d, DialogProgress dialogProgress)
        {
            Dispatcher.Invoke(() =>
            {
                this.CurrentProgress = dialogProgress.CurrentProgress;
                this.Message = dialogProgress.Message;
            });
        }

        /// <summary>
        /// Example: called 300 ms after Loaded, passedTime is 300 and timeLeftToWait is 700, so the
        /// close waits 700 ms; at 1500 ms the value is -500, the delay is skipped and the window
        /// closes at once. The method returns immediately and the close happens later on the UI
        /// thread.
        /// </summary>
        public void CloseWithWait()
        {
            int passedTime = (int)(DateTimeOffset.Now - loadedTime).TotalMilliseconds;
            int timeLeftToWait = MINIMUM_SHOW_TIME_MS - passedTime;
            _ = Task.Run(async () =>
            {
                try
                {
                    if (timeLeftToWait > 0)
                    {
                        await Task.Delay(timeLeftToWait);
                    }
                    Dispatcher.Invoke(this.Close);
                }
                catch (Exception ex)
                {
                    // Nothing awaits this task, so a failure in the wait or the close is only
                    // logged, and dropped when logger is null.
                    this.logger?.Error("CloseWithWait", ex);
                }
            });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.loadedTime = DateTimeOffset.Now;
        }

        private static void OnCancellableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                // The type check lets the callback act only on progress windows; ButtonGrid is
                // shown when the new value is true and collapsed otherwise.
                if (d is WpfProgressWindow progressWindow)
                {
                    progressWindow.ButtonGrid.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }, nameof(OnCancellableChanged));
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ExceptionWrapper.Wrap(() =>
            {
                // A null CancelCommand is skipped, but the button is still disabled and the
                // message switched, so a second click cannot repeat the request.
                this.CancelCommand?.Execute(null);
                this.ActionButton.IsEnabled = false;
                this.Message = this.CancellationMessage;
            }, nameof(this.OnCancelClick));
        }
    }
}
