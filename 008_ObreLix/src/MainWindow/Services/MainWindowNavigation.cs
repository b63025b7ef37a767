/*
 * Routes main-window navigation requests to callbacks that the owner assigns, and opens the
 * new-project window through the window service. When the new-project view model reports a
 * processed document, that window is closed, the created-project callback runs and an
 * informational dialog is shown. Each Open method does nothing while its callback is unset.
 */
using ObreLix.Interfaces;
using ObreLix.ViewModels;
using ObreLix.ViewModels.Dialog;
using ObreLix.Views;
using ObreLix.Views.Dialog;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ObreLix.MainWindow.Services
{
    /// <summary>
    /// Implementation to handle PRIBEVIOMainWindow navigation, i.e. which window is open.
    /// </summary>
    public class MainWindowNavigation : IMainWindowNavigation
    {
        private readonly IWindowService windowService;
        private readonly NewProjectWindowViewModel newProjectWindowViewModel;
        public Action OnNavigationToStartPage { get; set; }
        public Action OnNavigationToCreatedProject { get; set; }
        public Action<string, bool> OnNavigationToExistingProject { get; set; }
        public MainWindowNavigation(
            IWindowService _windowService,
            NewProjectWindowViewModel _newProjectWindowViewModel)
        {
            windowService = _windowService;
            newProjectWindowViewModel = _newProjectWindowViewModel;
            // This hook is wired here, so every document processed in the shared new-project view
            // model leads to OpenCreatedProject.
            newProjectWindowViewModel.OnDocumentProcessed = OpenCreatedProject;
        }

        public void OpenStartPage()
        {
            OnNavigationToStartPage?.Invoke();
        }

        public void OpenExistingProject(string projectId, bool existing)
        {
            OnNavigationToExistingProject?.Invoke(projectId, existing);
        }

        public void OpenNewProjectWindow()
        {
            windowService.Show<NewProjectWindow>(newProjectWindowViewModel, true, false);
        }

        /// <summary>
        /// The new-project window is closed before the callback switches the main window to the
        /// review page, and the three-paragraph notice is shown after that. The last paragraph is
        /// semibold.
        /// </summary>
        private void OpenCreatedProject()
        {
            windowService.Close(newProjectWindowViewModel);
            OnNavigationToCreatedProject?.Invoke();
            var vm = new FormattedMessageBoxViewModel(new List<Paragraph> {
                new Paragraph { Text = QualeZo.Resources.PRIBEVIOResources.Info_IxdeLiaFirstReview,
                    Weight = FontWeights.Normal },
                new Paragraph { Text = QualeZo.Resources.PRIBEVIOResources.Info_UseSidebarForIssueFound,
                    Weight = FontWeights.Normal },
                new Paragraph { Text = QualeZo.Resources.PRIBEVIOResources.Info_UseProfessionalJudgementForValidation,
                    Weight = FontWeights.SemiBold }
            }, QualeZo.Resources.PRIBEVIOResources.Message_DisplayName);
            windowService.ShowDialogWindow<FormattedMessageBox>(vm, false);
        }
    }
}
