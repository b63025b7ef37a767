/*
 * Shows one of four child views at a time, chosen by the type of the view model's
 * CurrentViewModel, and holds back window closing until the view model's CloseWindow has finished.
 * The constructor ties the two together: it subscribes to property changes through
 * DataContextChanged, assigns the view model, and hooks Closing.
 */
namespace ObreLix.MainWindow.Views
{
    using System.Windows;
    using ObreLix.MainWindow.ViewModels;
    using ObreLix.Services.Logging;
    using ObreLix.UMS.ViewModels;
    using ObreLix.UMS.Views;
    using ObreLix.ViewModels;
    using ObreLix.ViewModels.TestPages;
    using ObreLix.Views;
    using CommunityToolkit.Mvvm.ComponentModel;

    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ILogger logger;
        /// <summary>
        /// Becomes true only after CloseWindow completes. While it is false, every close attempt is
        /// cancelled and sent through CloseProject instead.
        /// </summary>
        private bool saved = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        /// <param name="_viewModel">The ViewModel for the MainWindow.</param>
        /// <param name="_logger">The logger.</param>
        public MainWindow(MainWindowViewModel _viewModel, ILogger _logger)
        {
            this.logger = _logger;
            InitializeComponent();

            // This handler is attached before DataContext is assigned below, so that first
            // assignment already subscribes. Unsubscribing the old view model stops a replaced one
            // from still switching views.
            DataContextChanged += (sender, args) =>
            {
                if (args.OldValue is MainWindowViewModel oldVm)
                {
                    oldVm.PropertyChanged -= this.CurrentViewModel_PropertyChanged;
                }

                if (args.NewValue is MainWindowViewModel newVm)
                {
                    newVm.PropertyChanged += this.CurrentViewModel_PropertyChanged;
                }
            };

            this.DataContext = _viewModel;
            this.Closing += this.MainWindow_Closing;
        }

        private void CurrentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.DataContext is not MainWindowViewModel viewModel)
            {
                return;
            }

            if (e.PropertyName != nameof(MainWindowViewModel.CurrentViewModel))
            {
                return;
            }

            // A null CurrentViewModel leaves the view that was shown before still visible.
            if (viewModel.CurrentViewModel == null)
            {
                return;
            }

            // All views are collapsed first so that at most one is visible afterwards. For an
            // unrecognised view model type, all of them stay collapsed and an error is logged.
            this.StartPageView.Visibility = Visibility.Collapsed;
            this.ProjectListView.Visibility = Visibility.Collapsed;
            this.ReviewPageView.Visibility = Visibility.Collapsed;
            this.LoginView.Visibility = Visibility.Collapsed;

            switch (viewModel.CurrentViewModel)
            {
                case ProjectListViewModel projectVM:
                    this.ProjectListView.Visibility = Visibility.Visible;
                    this.ProjectListView.DataContext = projectVM;
                    break;
                case StartPageViewModel startPageVM:
                    this.StartPageView.DataContext = startPageVM;
                    this.StartPageView.Visibility = Visibility.Visible;
                    break;
                case ReviewPageViewModel testPageVM:
                    this.ReviewPageView.DataContext = testPageVM;
                    this.ReviewPageView.Visibility = Visibility.Visible;
                    break;
                case LoginPageViewModel lPageVM:
                    this.LoginView.DataContext = lPageVM;
                    this.LoginView.Visibility = Visibility.Visible;
                    break;
                default:
                    logger.Log(new LogEntry(LoggingEventType.Error, "Unknown ViewModel"));
                    break;
            }
        }

        private async void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.saved)
            {
                // Closing cannot wait for async work, so the close is cancelled now. After the
                // save, CloseProject calls Shutdown, and the repeated Closing event then passes
                // because saved is true.
                e.Cancel = true;
                await this.CloseProject();
            }
        }

        private async System.Threading.Tasks.Task CloseProject()
        {
            if (this.DataContext is MainWindowViewModel vm)
            {
                await vm.CloseWindow();
                this.saved = true;
            }

            Application.Current?.Shutdown();
        }
    }
}
