/*
 * Backs the navigation bar. Each page command calls into a shared PageNavigation, which ignores a
 * repeat of the current page and otherwise calls back into the matching SwitchTo method wired in
 * the constructor; that method sets NavigationPageIndex and logs the switch. Sidebar commands
 * forward straight to PageNavigation. The calculator toggle opens or closes a calculator window
 * through the window service and remembers the last operator between openings.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.Interfaces;
using ObreLix.Services.Calculator;
using ObreLix.Services.Logging;
using ObreLix.Models.Enum;

namespace ObreLix.ViewModels.Controls.Navigation
{
    public class NavigationViewModel : ObservableObject
    {
        private readonly IWindowService windowService;
        private readonly ILogger logger;

        private CalculatorViewModel calculatorViewModel = null;

        private int navigationPageIndex = 0; // Initial value for application start
        public CalculatorViewModel CalculatorViewModel { get => calculatorViewModel; set => SetProperty(ref calculatorViewModel, value); }
        public int NavigationPageIndex { get => navigationPageIndex; set => SetProperty(ref navigationPageIndex, value); }
        /// <summary>
        /// When this equals zero, as before any calculator has been closed, a new calculator starts
        /// on Addition.
        /// </summary>
        public ArithmeticOperator LastCalculatorOperation { get; set; }

        private ICommand goToStartPage;
        private ICommand closeSidebar;
        private ICommand showVersionsSidebar;
        private ICommand showCommentsSidebar;
        private IRelayCommand showSidebarCommand;
        private RelayCommand switchToMaCommand;
        private ICommand switchToIcCommand;
        private ICommand switchToPyCommand;
        private ICommand toggleCalculator;

        private bool isPyEnabled;
        private bool isVcEnabled;
        private bool openCalculator;

        public ICommand GoToStartPage { get => goToStartPage; set => SetProperty(ref goToStartPage, value); }

        public ICommand CloseSidebar
        {
            get
            {
                // The sidebar and page commands are created on first read and cached; they depend
                // on pageNavigation, which the constructor sets.
                closeSidebar ??= new RelayCommand(pageNavigation.CloseSidebar);
                return closeSidebar;
            }
        }

        public ICommand ShowVersionsSidebar
        {
            get
            {
                showVersionsSidebar ??= new RelayCommand(pageNavigation.ShowVersionSidebar);
                return showVersionsSidebar;
            }
        }

        public ICommand ShowCommentsSidebar
        {
            get
            {
                showCommentsSidebar ??= new RelayCommand(pageNavigation.ShowCommentSidebar);
                return showCommentsSidebar;
            }
        }

        public ICommand ShowExportSidebarCommand
        {
            get { return showSidebarCommand ??= new RelayCommand(pageNavigation.ShowExportSidebar); }
        }

        /// <summary>
        /// This runs through PageNavigation, so NavigationPageIndex changes only through the
        /// SwitchToMa callback, and not at all when Ma is already selected.
        /// </summary>
        public RelayCommand SwitchToMaCommand
        {
            get
            {
                switchToMaCommand ??= new RelayCommand(() =>
                {
                    pageNavigation.SelectMa();
                });
                return switchToMaCommand;
            }

            set => switchToMaCommand = value;
        }

        private void SwitchToMa()
        {
            NavigationPageIndex = Convert.ToInt32(NavigationPagesIndex.Ma);
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $SwitchToMa action."));
        }

        public ICommand SwitchToIcCommand
        {
            get
            {
                switchToIcCommand ??= new RelayCommand(() =>
                {
                    pageNavigation.SelectIc();
                });
                return switchToIcCommand;
            }

            set => switchToIcCommand = value;
        }

        private void SwitchToIc()
        {
            NavigationPageIndex = Convert.ToInt32(NavigationPagesIndex.Ic);
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $SwitchToIc action."));
        }

        public ICommand SwitchToPyCommand
        {
            get
            {
                // CanExecute reads IsPyEnabled; the cached command hears of a change through
                // NotifyCanExecuteChanged in that property's setter.
                switchToPyCommand ??= new RelayCommand(() => { pageNavigation.SelectPy(); },
                    () => IsPyEnabled);
                return switchToPyCommand;
            }

            set => switchToPyCommand = value;
        }

        private void SwitchToPy()
        {
            NavigationPageIndex = Convert.ToInt32(NavigationPagesIndex.Py);
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $SwitchToPy action."));
        }

        /// <summary>
        /// A new command is built on every read and no CanExecuteChanged is ever raised. Instead,
        /// IsVcEnabled raises a change for this property, so bindings fetch a fresh command and
        /// query it again.
        /// </summary>
        public ICommand SwitchToVcCommand =>
            new RelayCommand(() =>
            {
                pageNavigation.SelectVc();
            }, () => IsVcEnabled);

        private void SwitchToVc()
        {
            NavigationPageIndex = Convert.ToInt32(NavigationPagesIndex.Vc);
            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $SwitchToVc action."));
        }

        public ICommand ToggleCalculator
        {
            get
            {
                if (toggleCalculator == null)
                {
                    toggleCalculator = new RelayCommand(() =>
                    {
                        // The flip comes first, so TryStoreLastCalculatorOperation stores the
                        // operator only when this toggle has closed the calculator. Any calculator
                        // window is closed in both directions before a new one may open.
                        OpenCalculator = !OpenCalculator;
                        TryStoreLastCalculatorOperation();
                        windowService.CloseCalculator();

                        if (OpenCalculator)
                        {
                            CalculatorViewModel = new CalculatorViewModel(new CalculationService(), logger)
                            {
                                ActiveOperator = LastCalculatorOperation == 0 ? ArithmeticOperator.Addition : LastCalculatorOperation,
                                CloseWindow = new RelayCommand(() =>
                                {
                                    // The calculator's own close button repeats the closing steps
                                    // and notifies PageNavigation, because it does not go through
                                    // this toggle.
                                    OpenCalculator = !OpenCalculator;
                                    TryStoreLastCalculatorOperation();
                                    windowService.CloseCalculator();
                                    pageNavigation.OnSetCalculatorMode();
                                })
                            };
                            CalculatorViewModel.InitializeObject();
                            windowService.OpenCalculator(CalculatorViewModel);
                        }
                        pageNavigation.OnSetCalculatorMode();
                        logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed $ToggleCalculator command."));
                    });
                }
                return toggleCalculator;
            }

            set => SetProperty(ref toggleCalculator, value);
        }

        // Store last selected calculator operation
        private void TryStoreLastCalculatorOperation()
        {
            // Stores only from a calculator that is now closed; the view model stays assigned
            // after closing, so its operator can still be read here.
            if (CalculatorViewModel != null && !OpenCalculator) LastCalculatorOperation = CalculatorViewModel.ActiveOperator;
        }

        public bool IsPyEnabled
        {
            get => isPyEnabled;
            set
            {
                // SetProperty returns false for an unchanged value, so the command is notified
                // only on real changes.
                if (SetProperty(ref isPyEnabled, value)) (switchToPyCommand as IRelayCommand)?.NotifyCanExecuteChanged();
            }
        }

        public bool IsVcEnabled
        {
            get => isVcEnabled;
            set
            {
                if (SetProperty(ref isVcEnabled, value)) OnPropertyChanged(nameof(SwitchToVcCommand));
            }
        }

        public bool OpenCalculator
        {
            get => openCalculator;
            set => SetProperty(ref openCalculator, value);
        }

        private readonly PageNavigation pageNavigation;

        /// <summary>
        /// These assignments replace any handlers already on the shared PageNavigation, so the last
        /// view model built on it receives the selections.
        /// </summary>
        public NavigationViewModel(IWindowService _windowService, ILogger _logger, PageNavigation _pageNavigation)
        {
            windowService = _windowService;
            logger = _logger;
            pageNavigation = _pageNavigation;
            pageNavigation.OnMaPageSelected = SwitchToMa;
            pageNavigation.OnIcPageSelected = SwitchToIc;
            pageNavigation.OnPyPageSelected = SwitchToPy;
            pageNavigation.OnVcPageSelected = SwitchToVc;
        }

        public void FallBackToMaPage()
        {
            // The index is also set directly, because SelectMa does nothing, and calls no
            // handlers, when Ma is already the selected page.
            NavigationPageIndex = Convert.ToInt32(NavigationPagesIndex.Ma);
            pageNavigation.SelectMa();
        }
    }
}
