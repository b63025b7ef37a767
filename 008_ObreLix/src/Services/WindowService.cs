namespace ObreLix.Services
{
    using ObreLix.Interfaces;
    using ObreLix.Models;
    using ObreLix.Properties;
    using ObreLix.Resources.CustomComponents;
    using ObreLix.Resources.Extensions;
    using ObreLix.Services.Wrappers;
    using ObreLix.Utils;
    using ObreLix.Views;
    using ObreLix.Views.Controls;
    using ObreLix.Views.Controls.DocumentViewer;
    using ObreLix.Views.Dialog;
    using ObreLix.ViewModels.Controls;
    using ObreLix.ViewModels.Dialog;
    using QualeZo.Models;
    using ObreLix.ViewModels;
    using ModernWpf;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Management;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Microsoft.FeatureManagement;
    using ObreLix.Services.Logging;
    using System.Windows.Media;
    using Point = System.Windows.Point;

    /// <summary>
    /// Provide management of windows and dialogs.
    /// </summary>
    public class WindowService : IWindowService
    {
        /// <summary>
        /// Optional; every log call in this class goes through ?. so a null logger only skips
        /// logging.
        /// </summary>
        private readonly ILogger logger;
        private readonly IFeatureManager featureManager;
        /// <summary>
        /// Holds either the plain flyout or the edit-calculation variant; null means no statement
        /// flyout is open.
        /// </summary>
        private DraggableWhitespaceWindow flyout;
        /// <summary>
        /// Shared by the statement flyout and the group flyout, so dragging one sets where the
        /// other opens next. The default (0,0) means "no saved position", so a window dragged
        /// exactly to the screen origin is treated as never dragged.
        /// </summary>
        private PointF draggedFlyoutPosition;
        private CustomTickmarksFlyout customTickmarkFlyout;
        private GroupFlyout groupFlyout;
        private Views.Controls.Calculator calculator;
        /// <summary>
        /// Shared by the folder and file pickers, so picking in one sets the starting folder of the
        /// other.
        /// </summary>
        private string openFileDialogLastPath;
        /// <summary>
        /// Protected and only created when null, so a subclass can put its own dialog here before
        /// SelectFileDialog runs; it is reset to null after every use.
        /// </summary>
        protected IOpenFileDialog OpenFileDialog;
        private PasswordWindow passwordWindow;

        /// <summary>
        /// Gets a value indicating whether the statement calculator is currently open.
        /// </summary>
        /// <value><c>true</c> if the calculator is currently open; otherwise, <c>false</c>.</value>
        public bool CalculatorIsOpen => this.calculator != null;

        /// <summary>
        /// Gets a value indicating whether the statement flyout is currently open.
        /// </summary>
        /// <value><c>true</c> if the flyout is currently open; otherwise, <c>false</c>.</value>
        public bool FlyoutIsOpen => this.flyout != null || this.groupFlyout != null;

        /// <summary>
        /// Only windows opened through Show are tracked here; Close, CloseAllWindows and the OCR
        /// and password prompts look only in this list.
        /// </summary>
        private readonly List<Window> windows = new List<Window>();

        public WindowService( IFeatureManager _featureManager, ILogger _logger )
        {
            featureManager = _featureManager;
            logger = _logger;
        }

        /// <inheritdoc />
        public void OpenCalculator( CalculatorViewModel viewModel )
        {
            // A new calculator replaces the reference without closing any calculator already open,
            // so call CloseCalculator first to avoid an untracked window.
            this.calculator = new Views.Controls.Calculator()
            {
                DataContext = viewModel,
                Owner = Application.Current.MainWindow
            };

            // Ensure the calculator does not jump to an unintended position by setting its position manually.
            this.SetCalculatorPosition();

            this.calculator.Show();
        }

        /// <inheritdoc />
        public void CloseCalculator()
        {
            // Activates the owner before closing so focus goes back to the main window and not to
            // another application.
            this.calculator?.Owner?.Activate();
            this.calculator?.Close();

            // Cleared after closing so CalculatorIsOpen turns false; calling this again when
            // nothing is open does nothing.
            this.calculator = null;
        }

        private Button GetCalculatorButtonControl( Window window )
        {
            return VisualComponentHelper.FindChild<Button>( window, "Calculator" );
        }

        // Places the calculator below the calculator button of the main window
        private void SetCalculatorPosition()
        {
            // Assumes the main window contains both the "Calculator" button and the primary
            // statement viewer; if either is missing this throws a NullReferenceException.
            var window = Application.Current.MainWindow;
            var calculatorBtn = this.GetCalculatorButtonControl( window );
            var statementViewer = this.GetStatementViewerControl( window );

            // get padding from the viewer toolbar as well since there's a margin there
            double viewerToolbarHeight = statementViewer.DocumentViewerBar.ActualHeight + statementViewer.Margin.Top;

            // use mainwindow's location as offset since we're using pointtoscreen
            var menuBtnLocation = calculatorBtn.PointToScreen( new Point( 0, 0 ) );

            // PointToScreen returns physical pixels while Left and Top are in device-independent
            // units, so every screen value below is divided by the DPI scale. At 150% scaling, a
            // button at physical x=900 gives 900 / 1.5 = 600.
            var dpi = VisualTreeHelper.GetDpi( window );

            // since we use pointtoscreen, the points are physical  measures, we need to convert them to logical ones to also
            // account for system dpi
            var deviceIndependentXLocation = menuBtnLocation.X / dpi.DpiScaleX;
            // The toolbar height added below is already in WPF units and is not divided by the
            // scale.
            var deviceIndependentYLocation = menuBtnLocation.Y / dpi.DpiScaleY;

            // The calculator's top edge goes below the button plus the viewer toolbar and its top
            // margin.
            var addMenuButtonHeight = calculatorBtn.ActualHeight / dpi.DpiScaleY + viewerToolbarHeight;

            // get left offset to place the flyout properly
            var flyoutLeftOffset = this.calculator.MaxWidth / dpi.DpiScaleX;

            // The calculator's right side lines up with the button's left edge, offset by the
            // calculator's MaxWidth.
            this.calculator.Left = deviceIndependentXLocation - flyoutLeftOffset;
            this.calculator.Top = deviceIndependentYLocation + addMenuButtonHeight;
        }

        /// <inheritdoc />
        public void OpenFlyout(FlyoutViewModel viewModel)
        {
            // Only one statement flyout is open at a time; the old one is closed before the new
            // one replaces the field.
            if (this.FlyoutIsOpen)
            {
                this.CloseFlyout();
            }

            // Edit Calculation Flyout (TypeA Feature toggle)
            if (this.featureManager.IsEnabledAsync("MathematicalCorrection").Result && viewModel is MaFlyoutViewModel)
            {
                flyout = new Views.Controls.FlyoutWithEditCalculation()
                {
                    DataContext = viewModel,
                    Owner = Application.Current.MainWindow
                };
            }
            else // Normal Flyout Modal
            {
                flyout = new Views.Controls.Flyout()
                {
                    DataContext = viewModel,
                    Owner = Application.Current.MainWindow
                };
            }

            // Keeps the last dragged spot so the next flyout opened for a review item can reuse
            // it.
            flyout.OnDragged = () =>
            {
                var left = flyout.Left;
                var top = flyout.Top;

                this.draggedFlyoutPosition = new PointF( (float)left, (float)top );
            };

            // no reviewitem = use the mouse position
            if (viewModel.ReviewItem == null)
            {
                // Uses the flyout's ActualHeight, which is still 0 before Show, so the flyout's
                // top edge starts at the cursor.
                this.SetFlyoutPositionToMousePoint(); 
            }
            else
            {
                // check if flyout still has a saved position
                if (this.draggedFlyoutPosition != default)
                {
                    // reuse the position the flyout was last dragged to
                    flyout.Left = (double)this.draggedFlyoutPosition.X;
                    flyout.Top = (double)this.draggedFlyoutPosition.Y;
                }
                else
                {
                    // if no position, calculate a starting position
                    this.SetFlyoutPosition( viewModel.FlyoutPosition.PageNumber,
                    viewModel.FlyoutPosition.LocationOnViewer.X,
                    viewModel.FlyoutPosition.LocationOnViewer.Y );
                }
            }

            // The off-screen check below needs a shown window, so it has to run after Show.
            flyout.Show();

            // adjust window if off screen
            if (!flyout.AdjustWindowIfNotOnScreen())
            {
                // If the flyout could not be brought back on screen, it falls back to the tickmark
                // position. With no review item, FlyoutPosition may be null here.
                this.SetFlyoutPosition( viewModel.FlyoutPosition.PageNumber,
                    viewModel.FlyoutPosition.LocationOnViewer.X,
                    viewModel.FlyoutPosition.LocationOnViewer.Y );
            }
        }


        /// <inheritdoc />
        public void OpenCustomTickmarkFlyout( CustomTickmarksFlyoutViewModel viewModel )
        {
            // The field is replaced each time without closing the previous tickmark flyout.
            this.customTickmarkFlyout = new CustomTickmarksFlyout()
            {
                Owner = Application.Current.MainWindow,
                DataContext = viewModel
            };   
            // Errors while placing or showing are swallowed, for example when no statement flyout
            // exists to anchor to, so opening it never throws to the caller.
            try
            {
                this.SetCustomTickmarkFlyoutPosition();

                this.customTickmarkFlyout.Show();
            }
            catch { }
            
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OpenCustomTickmarkFlyout command."));
        }

        /// <inheritdoc />
        public void OpenGroupFlyout( GroupFlyoutViewModel viewModel )
        {
            // The group flyout replaces any earlier one, but the statement flyout stays open.
            CloseGroupFlyout();

            this.groupFlyout = new Views.Controls.GroupFlyout()
            {
                DataContext = viewModel,
                Owner = Application.Current.MainWindow,
            };
            this.groupFlyout.OnDragged = () =>
            {
                var left = groupFlyout.Left;
                var top = groupFlyout.Top;

                this.draggedFlyoutPosition = new PointF( (float)left, (float)top );
            };

            if (this.draggedFlyoutPosition != default)
            {
                // reuse the position the flyout was last dragged to
                groupFlyout.Left = (double)this.draggedFlyoutPosition.X;
                groupFlyout.Top = (double)this.draggedFlyoutPosition.Y;
            }
            else
            {
                // Places the flyout so its bottom edge sits at the mouse cursor.
                this.SetFlyoutPositionToMousePoint( true );
            }

            groupFlyout.Show();
        }

        /// <inheritdoc />
        public void CloseFlyout()
        { 
            this.flyout?.Owner?.Activate();
            this.flyout?.Close();

            this.flyout = null;
        }

        /// <inheritdoc />
        public void CloseGroupFlyout()
        {
            this.groupFlyout?.Close();
            this.groupFlyout = null;
        }

        /// <summary>
        /// The page coordinates go through the PDF viewer to screen pixels and then to WPF units.
        /// At 125% scaling, a viewer origin at physical (500, 250) with a tickmark offset of (100,
        /// 50) gives left = 400 + 80 = 480 and top = 200 + 40 = 240.
        /// </summary>
        private void SetFlyoutPosition( int pageNumber, float pdfXCoordinate, float pdfYCoordinate )
        {
            var window = Application.Current.MainWindow;

            var viewer = this.GetStatementViewerControl( window );

            // if still null return
            if (viewer == null) return;

            // Assumes the primary viewer contains the "PdfStatementViewer" child; unlike the
            // viewer itself, this one is not null-checked.
            var pdfContainer = this.GetPdfStatementViewerControl( viewer );

            // Get offset position of screen to be used in DPI calcs. Required with using multiple monitor setups
            var offPosition = pdfContainer.PointToScreen( new Point( 0, 0 ) );

            // get System's DPI value to be able to get proper offset values
            var dpi = VisualTreeHelper.GetDpi( window );

            var tickmarkLocation = pdfContainer.GetTickmarkScreenPosition( pageNumber, pdfXCoordinate, pdfYCoordinate );
            var deviceIndependentXOffset = offPosition.X / dpi.DpiScaleX;
            var deviceIndependentYOffset = offPosition.Y  / dpi.DpiScaleY;

            double top = deviceIndependentYOffset + tickmarkLocation.Y / dpi.DpiScaleY;
            double left = deviceIndependentXOffset + tickmarkLocation.X / dpi.DpiScaleX;

            this.flyout.Top = top;
            this.flyout.Left = left;
        }

        private void SetFlyoutPositionToMousePoint(bool isGroupFlyout = false)
        {
            // TransformFromDevice turns the physical cursor position into WPF units using the main
            // window's DPI.
            var point = PresentationSource.FromVisual( Application.Current.MainWindow ).CompositionTarget.TransformFromDevice.Transform( this.GetMousePosition() );
            var left = point.X;
            if (isGroupFlyout)
            {
                // Only one flyout field is used per call, so the matching window must already be
                // created.
                var top = point.Y - this.groupFlyout.ActualHeight;
                this.groupFlyout.Left = left;
                this.groupFlyout.Top = top;
                return;
            }

            var top2 = point.Y - this.flyout.ActualHeight;
            this.flyout.Left = left;
            this.flyout.Top = top2;
        }

        // calculations for CustomTickmarkFlyout
        private void SetCustomTickmarkFlyoutPosition()
        {
            //Check for ctm button in flyout
            var ctmBtnInFlyout = ModernWpf.VisualTree.FindDescendantByName( flyout, "CustomTickmarks" );
            if (ctmBtnInFlyout != null)
            {
                // The button's offset inside the flyout decides where the tickmark flyout opens:
                // beside it, at the same height.
                var ctmBtnLocation = ctmBtnInFlyout.TransformToAncestor( flyout ).Transform( new Point( 0, 0 ) );

                double left = flyout.Left + flyout.Width - ctmBtnLocation.X;
                double top = flyout.Top + ctmBtnLocation.Y;

                var dpi = VisualTreeHelper.GetDpi( Application.Current.MainWindow );

                var customTMWidth = this.customTickmarkFlyout.MaxWidth;
                // flyout cant be placed on current point, move to opposite end of flyout
                if (this.WillWindowBeOffScreen( dpi, left, top, customTMWidth, 1 ))
                {
                    // If there is no room on the right, the tickmark flyout opens flush against
                    // the flyout's left edge.
                    left = flyout.Left - customTMWidth;

                    this.customTickmarkFlyout.Left = left;
                    this.customTickmarkFlyout.Top = top;
                    return;
                }

                this.customTickmarkFlyout.Left = left;
                this.customTickmarkFlyout.Top = top;
            }
        }

        /// <inheritdoc />
        public bool ShowOCRPromptDialog()
        {
            bool res = false;

            Application.Current?.Dispatcher.Invoke(() =>
            {
                // NOTE: Hides a statement in the background to help display the whole message dialog.
                // This scenario happens in BatchOCR where a newly created project is opened behind it.
                var batchOcrWindow = this.windows.FirstOrDefault(k => k is NewProjectWindow || k is NewVersionWindow);

                var previousOpacity = batchOcrWindow?.Opacity ?? 0;

                // The window behind is hidden while the modal prompt is open, then its opacity is
                // put back.
                if (batchOcrWindow != null) batchOcrWindow.Opacity = 0;

                // True only when the user answers Yes.
                res = this.ShowDialogWindow<MessageBoxWindow>( new MessageBoxWindowViewModel(Resources.OCR_PromptDialog, false));

                if (batchOcrWindow != null) batchOcrWindow.Opacity = previousOpacity;
            });

            return res;
        }

        /// <inheritdoc />
        public void ShowOCRNotEnabledDialog()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // NOTE: Hides a statement in the background to help display the whole message dialog.
                // This scenario happens in BatchOCR where a newly created project is opened behind it.
                var batchOcrWindow = this.windows.FirstOrDefault(k => k is NewProjectWindow || k is NewVersionWindow);

                var previousOpacity = batchOcrWindow?.Opacity ?? 0;

                if (batchOcrWindow != null) batchOcrWindow.Opacity = 0;

                this.ShowDialogWindow<MessageBoxWindow>( new MessageBoxWindowViewModel( Resources.OCR_NotEnabledMessage, true ) );

                if (batchOcrWindow != null) batchOcrWindow.Opacity = previousOpacity;
            });
        }

        /// <inheritdoc />
        public void ShowOCRFailedDialog(string message)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // NOTE: Hides a statement in the background to help display the whole message dialog.
                // This scenario happens in BatchOCR where a newly created project is opened behind it.
                var batchOcrWindow = this.windows.FirstOrDefault(k => k is NewProjectWindow || k is NewVersionWindow);

                var previousOpacity = batchOcrWindow?.Opacity ?? 0;

                if (batchOcrWindow != null) batchOcrWindow.Opacity = 0;

                this.ShowDialogWindow<MessageBoxWindow>( new MessageBoxWindowViewModel( message, true ) );

                if (batchOcrWindow != null) batchOcrWindow.Opacity = previousOpacity;
            });
        }

        /// <inheritdoc />
        public bool ShowEditCalculationExitConfirmation()
        {
            var viewModel = new MessageBoxWindowViewModel( Resources.EditCalculation_Exit_Confirmation_Message , false)
            {
                MessageTitle = Resources.EditCalculation_Exit_Confirmation_Title ,

            };


            bool result = this.ShowDialogWindow<MessageBoxWindow>(viewModel);

            return result;
        }

        /// <inheritdoc />
        public void ShowPasswordWindow(PasswordWindowViewModel viewModel )
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // NOTE: Hides a statement in the background to help display the whole message dialog.
                // This scenario happens in BatchOCR where a newly created project is opened behind it.
                var batchOcrWindow = this.windows.FirstOrDefault(k => k is NewProjectWindow || k is NewVersionWindow);

                var previousOpacity = batchOcrWindow?.Opacity ?? 0;

                if (batchOcrWindow != null) batchOcrWindow.Opacity = 0;

                this.passwordWindow = this.CreateWindow<PasswordWindow>( viewModel );

                this.passwordWindow.ShowDialog();

                // NOTE: There's a scenario when batch ocr dialog is aready closed then opacity value changes back causing the batch ocr dialog to appear back.
                // But there's one issue - the create new project document is already loaded in the background so this needs to be backtracked.
                if (batchOcrWindow != null && this.windows.Any(k => k is NewProjectWindow || k is NewVersionWindow))
                {
                    batchOcrWindow.Opacity = previousOpacity;
                }
            });
        }

        /// <inheritdoc />
        public void ClosePasswordWindow()
        {
            this.passwordWindow?.Close();

            this.passwordWindow = null;
        }

        /// <inheritdoc />
        public ProgressWindow ShowProgressWindow(Action processBeforeClosing, out Exception actionThrownException)
        {
            ProgressWindow window = null;
            Exception exception = null;

            // The action runs on a worker thread while the UI thread stays in the modal progress
            // dialog below.
            Task.Run( ()=> {

                try
                {
                    processBeforeClosing?.Invoke();
                }
                catch (Exception ex)
                {
                    logger?.Log( new LogEntry( LoggingEventType.Error, ex.Message ) );

                    exception = ex;
                }

                // NOTE: Dispatch it to close the window in UI thread.
                Application.Current?.Dispatcher.Invoke( () =>
                {
                    // If the action ends before the dispatcher has created the window, window is
                    // still null here and the dialog is never closed by this code.
                    window?.Close();
                } );
            } );



            // NOTE: This should not be moved as this needs to open up a modal window while waiting for the Task to finish
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // This runs on the UI thread and blocks until the task closes the dialog, so
                // `exception` is already set when it is read below.
                window = this.CreateWindow<ProgressWindow>(new ProgressWindowViewModel( Resources.ProgressWindow_Saving) );

                window.ShowDialog(); // This is done before the Task is finished.
            });


            actionThrownException = exception;
            return window;
        }

        /// <inheritdoc />
        public ChangeProjectLocationResult ShowChangeProjectLocation(ChangeProjectLocationDialogViewModel viewModel)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.ShowDialogWindow<ChangeProjectLocationDialog>(viewModel);
            });

            // The dialog writes its result into the view model; the value is read after the modal
            // dialog closes.
            return viewModel.ChangeProjectLocationResult;
        }

        /// <inheritdoc />
        public void Show<TWindow>(object viewModel, bool modal = false, bool parentless = false) where TWindow : Window, new()
        {
            var window = this.CreateWindow<TWindow>(viewModel, parentless);
            // Tracked here so Close(viewModel) and CloseAllWindows can find the window later.
            this.windows.Add(window);

            if (modal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        // called by the NewVersionWindow and the ViewModeWindow
        /// <inheritdoc />
        public void Close(object viewModel)
        {
            if (this.windows == null || this.windows.Count < 1)
            {
                return;
            }

            Window removeWindow = null;

            // Closes every window bound to this view model, but only the last match is removed
            // from the list.
            foreach (var window in this.windows)
            {
                if (window.DataContext == viewModel)
                {
                    window.Close();

                    removeWindow = window;
                }
            }

            if (removeWindow != null)
            {
                // Only windows created with the Show method are supposed to be inside this collection
                this.windows.Remove(removeWindow);
            }
        }

        /// <inheritdoc />
        public bool ShowDialogWindow<TWindow>(object viewModel, bool parentless = false) where TWindow : Window, new()
        {
            this.CreateWindow<TWindow>(viewModel, parentless).ShowDialog();

            // True only for a message box view model answered Yes; any other view model always
            // gives false.
            if (viewModel is MessageBoxWindowViewModel messageBoxViewModel && messageBoxViewModel.DialogResult == MessageBoxResult.Yes)
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public virtual bool ShowWin32Dialog(Microsoft.Win32.CommonDialog dialog)
        {
            // A null dialog or a null result both count as cancelled.
            var showDialogResult = dialog?.ShowDialog();

            if (showDialogResult == null)
            {
                return false;
            }

            return showDialogResult.Value;
        }

        /// <inheritdoc />
        public void ShowMessageDialog(string message)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                this.ShowDialogWindow<MessageBoxWindow>( new MessageBoxWindowViewModel( message, true ) );
            });
        }

        /// <inheritdoc />
        public string ShowInputDialog<TWindow>(object viewModel) where TWindow : Window, new()
        {
            this.CreateWindow<TWindow>(viewModel).ShowDialog();

            if (viewModel is MessageBoxTextWindowViewModel messageBoxTextWindowViewModel && messageBoxTextWindowViewModel.DialogResult == MessageBoxResult.Yes)
            {
                return messageBoxTextWindowViewModel.InputText;
            }

            // Cancelling returns an empty string, and so does confirming with an empty input, so
            // callers cannot tell the two apart.
            return string.Empty;
        }

        /// <inheritdoc />
        public bool TrySelectSavePath(string defaultFileName, string defaultExtension, string filter, out string path)
        {
            path = string.Empty;

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
            {
                FileName = defaultFileName,
                DefaultExt = defaultExtension,
                Filter = filter
            };

            // Show save dialog and do nothing if cancelled.
            if (this.ShowWin32Dialog(saveFileDialog) != true)
            {
                return false;
            }

            // If filename is empty then do nothing.
            if (string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                return false;
            }

            path = saveFileDialog.FileName;

            // Sanitize the full path
            FilePathHelper.SanitizeFilePath(ref path, defaultExtension);

            return true;
        }

        /// <inheritdoc />
        public void CloseAllWindows()
        {
            this.CloseGroupFlyout();
            this.CloseFlyout();

            // The tracked windows are closed before the list is cleared, so Close(viewModel) later
            // finds nothing.
            foreach (var window in this.windows) // closes the version window and ROV window
            {
                window.Close();
            }

            this.windows.Clear();
        }

        /// <inheritdoc />
        public void ExecuteActionOnWindow( Action<ReviewItem> action, ReviewItem item, bool currentTestPage)
        {
            var testpageTab = VisualComponentHelper.FindChild<TabControl>( Application.Current.MainWindow, "PagesTab");

            if (testpageTab != null )
            {
                // Queued at Loaded priority so the action runs after pending layout from a page
                // switch has finished.
                testpageTab.Dispatcher.BeginInvoke( DispatcherPriority.Loaded, new Action( async ()=>
                {
                    // When jumping to another page, wait briefly before the action runs so that
                    // clicking or hovering on a recently made statement does not crash.
                    if (!currentTestPage)
                        await Task.Delay( 5 );

                    action?.Invoke(item);
                }));
            }
            else
            {
                logger?.Log( new LogEntry( LoggingEventType.Warning, "Could not find the TestPage control." ) );
            }
        }

        /// <inheritdoc />
        public string SelectFolderDialog(out bool isCancelled, bool rememberLastPath)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Check if the user has selected a directory for the previous dialog, 
                // if so default the dialog to open that previous directory.
                if (rememberLastPath)
                {
                    folderBrowserDialog.SelectedPath = openFileDialogLastPath;
                }

                System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();
                // On cancel, the method still returns the previous remembered folder, so callers
                // must check isCancelled.
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    openFileDialogLastPath = folderBrowserDialog.SelectedPath;
                    isCancelled = false;
                    return openFileDialogLastPath;
                }
                else
                {
                    isCancelled = true;
                    return openFileDialogLastPath;
                }
            }
        }

        /// <inheritdoc />
        public string SelectFileDialog(string defaultExtension, string filter)
        {
            if (this.OpenFileDialog == null)
            {
                this.OpenFileDialog = new OpenFileDialogWrapper();
            }
            this.OpenFileDialog.InitialDirectory = this.openFileDialogLastPath;
            // RestoreDirectory keeps the process's current directory unchanged after the dialog
            // closes.
            this.OpenFileDialog.RestoreDirectory = true;
            this.OpenFileDialog.DefaultExt = defaultExtension;
            this.OpenFileDialog.Filter = filter;

            logger?.Log( new LogEntry( LoggingEventType.Information, "Executed $SelectFileDialog command." ) );

            var selectedFileName = string.Empty;
            if (this.OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                selectedFileName = this.OpenFileDialog.FileName;
                // Only a confirmed selection changes the remembered folder.
                this.openFileDialogLastPath = System.IO.Path.GetDirectoryName(selectedFileName);
            }
            this.OpenFileDialog = null;
            return selectedFileName;
        }

        private TWindow CreateWindow<TWindow>(object viewModel, bool parentless = false) where TWindow : Window, new()
        {
            TWindow window = new TWindow { DataContext = viewModel };

            if (parentless)
            {
                return window;
            }

            window.Owner = Application.Current.MainWindow;
            return window;
        }

        /// <summary>
        /// Gets the statemeet viewer control from the passed window.
        /// </summary>
        /// <param name="window">The window containing the statement viewer.</param>
        /// <returns>Returns the statement viewer control if found, other wise returns null.<see cref="StatementViewer"/></returns>
        private StatementViewer GetStatementViewerControl(Window window)
        {
            return VisualComponentHelper.FindChild<StatementViewer>(window, "PrimaryStatementViewer");
        }

        private PdfStatementViewer GetPdfStatementViewerControl( StatementViewer primaryStatementViewer )
        {
            return VisualComponentHelper.FindChild<PdfStatementViewer>( primaryStatementViewer, "PdfStatementViewer" );
        }

        private bool WillWindowBeOffScreen(DpiScale dpi, double left, double top, double width, double height)
        {
            // Windows forms rely on OS's DPI setting where os meausures in physical pixels while WPF measures in logical pixels.
            // OS's rect measurements shoud be converted to same metric
            System.Drawing.Rectangle windowBounds = new System.Drawing.Rectangle((int)left, (int)top, (int)width, (int)height);
            var bounds = System.Windows.Forms.Screen.AllScreens.Select( screen =>
               new System.Drawing.Rectangle( (int)(screen.WorkingArea.Left / dpi.DpiScaleX), (int)(screen.WorkingArea.Top / dpi.DpiScaleY),
               (int)(screen.WorkingArea.Width / dpi.DpiScaleX) , (int)(screen.WorkingArea.Height/ dpi.DpiScaleY) ) ).ToList();
            // The window has to fit fully inside a single screen; a window spanning two monitors
            // counts as off screen.
            var onscreen = bounds.Any( sr => sr.Contains( windowBounds ) );
            return !onscreen;
        }

        /// <summary>
        /// Gets the mouse position.
        /// </summary>
        /// <returns>Returns the position of the mouse using coordinates X and Y.<see cref="Point"/></returns>
        private Point GetMousePosition()
        {
            var gdiPoint = System.Windows.Forms.Control.MousePosition; // If for some reason WPF complains about System.Drawing namespace, replace this with WPF's Mouse.GetPosition()
            return new Point( gdiPoint.X, gdiPoint.Y );
        }
    }
}
