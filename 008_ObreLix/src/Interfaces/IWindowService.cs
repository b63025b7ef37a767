/*
 * Declares window and dialog operations driven by view models. It opens and closes the calculator,
 * flyouts, password and progress windows, and generic or modal windows. It also shows message,
 * input, file, folder and save dialogs and OCR prompts. The CommonDialog alias refers to the
 * Microsoft.Win32 dialog type.
 */
using System;
using System.Windows;
using QualeZo.Models;
using ObreLix.Views.Controls;
using ObreLix.ViewModels.Controls;
using Microsoft.Win32;
using CommonDialog = Microsoft.Win32.CommonDialog;
using ObreLix.ViewModels.Dialog;

namespace ObreLix.Interfaces
{
    public interface IWindowService
    {
        bool CalculatorIsOpen { get; }

        bool FlyoutIsOpen { get; }

        void OpenCalculator(CalculatorViewModel viewModel);

        void CloseCalculator();

        /// <summary>
        /// The new() constraint requires TWindow to have a public parameterless constructor; modal
        /// and parentless both default to false.
        /// </summary>
        void Show<TWindow>(object viewModel, bool modal = false, bool parentless = false) where TWindow : Window, new();

        void Close(object windowViewModel);

        void OpenFlyout(FlyoutViewModel viewModel);

        void CloseFlyout();

        /// <returns>Dialog result</returns>
        bool ShowDialogWindow<TWindow>(object viewModel, bool parentless = false) where TWindow : Window, new();

        /// <returns>Dialog result</returns>
        bool ShowWin32Dialog(CommonDialog dialog);

        void ShowMessageDialog(string message);

        string ShowInputDialog<TWindow>(object viewModel) where TWindow : Window, new();

        void OpenCustomTickmarkFlyout(CustomTickmarksFlyoutViewModel viewModel);

        void OpenGroupFlyout(GroupFlyoutViewModel viewModel);

        /// <summary>
        /// The chosen path comes back through the out parameter, alongside the bool result.
        /// </summary>
        bool TrySelectSavePath(string defaultFileName, string defaultExtension, string filter, out string path);

        void CloseGroupFlyout();

        /// <summary>
        /// Takes the action and its ReviewItem separately, plus a flag for the current test page.
        /// </summary>
        void ExecuteActionOnWindow(Action<ReviewItem> action, ReviewItem item, bool currentTestPage);

        void CloseAllWindows();

        /// <summary>
        /// Displays a select folder dialog.
        /// </summary>
        /// <param name="isCancelled">Whether user pressed cancel</param>
        /// <param name="rememberLastFolder">Whether to remember last selected folder</param>
        /// <returns>Returns the path to selected folder, returns and empty string if user hasn't selected folder or pressed cancel</returns>
        string SelectFolderDialog(out bool isCancelled, bool rememberLastFolder);

        string SelectFileDialog(string defaultExtension, string filter);

        bool ShowOCRPromptDialog();

        void ShowOCRNotEnabledDialog();

        void ShowOCRFailedDialog(string message);

        bool ShowEditCalculationExitConfirmation();

        void ShowPasswordWindow(PasswordWindowViewModel viewModel);

        void ClosePasswordWindow();

        /// <summary>
        /// Takes an action and returns the ProgressWindow, with an Exception handed back through an
        /// out parameter.
        /// </summary>
        ProgressWindow ShowProgressWindow(Action processBeforeClosing, out Exception actionThrownException);

        ChangeProjectLocationResult ShowChangeProjectLocation(ChangeProjectLocationDialogViewModel viewModel);
    }
}
