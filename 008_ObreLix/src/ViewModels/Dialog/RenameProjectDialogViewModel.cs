/*
 * Backs a dialog that renames the project identified by the id passed in. Rename rejects a blank
 * name by clearing IsNewNameNotNull, which the view can show as an error, and keeps the dialog
 * open. Otherwise it awaits the project service, then closes the dialog and logs. Cancel clears
 * the name, closes and logs. Both close through the window service by view model rather than with
 * the IClosable parameter.
 */
using CommunityToolkit.Mvvm.Input;
using ObreLix.Interfaces;
using ObreLix.Services.Logging;
using System.Threading.Tasks;

namespace ObreLix.ViewModels.Dialog
{
    public class RenameProjectDialogViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private readonly IWindowService windowService;
        private readonly IProjectService projectService;
        private readonly ILogger logger;
        private readonly string projectId;
        private string newName;
        /// <summary>
        /// Starts true so no error shows before the first rename attempt.
        /// </summary>
        private bool isNewNameNotNull = true;
        private AsyncRelayCommand<IClosable>? renameProjectCommand;
        private RelayCommand<IClosable>? cancelCommand;

        public RenameProjectDialogViewModel(string _projectId, IWindowService _windowService, IProjectService _projectService, ILogger _logger)
        {
            windowService = _windowService;
            projectService = _projectService;
            projectId = _projectId;
            logger = _logger;
        }

        public string NewName { get => newName; set => SetProperty(ref newName, value); }

        public bool IsNewNameNotNull { get => isNewNameNotNull; set => SetProperty(ref isNewNameNotNull, value); }

        public AsyncRelayCommand<IClosable> RenameProjectCommand
        {
            get
            {
                if (renameProjectCommand == null)
                {
                    renameProjectCommand = new AsyncRelayCommand<IClosable>(RenameProject);
                }

                return renameProjectCommand;
            }
        }

        public RelayCommand<IClosable> CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand<IClosable>(CancelRenameProject);
                }

                return cancelCommand;
            }
        }

        private async Task RenameProject(IClosable window)
        {
            // Reads the backing field, which holds the same value as NewName; null, empty and
            // whitespace-only names all fail.
            if (string.IsNullOrWhiteSpace(newName))
            {
                IsNewNameNotNull = false;
                return;
            }

            IsNewNameNotNull = true;

            // Closing and logging come after the await, so if the rename throws, the dialog stays
            // open and nothing is logged.
            await projectService.RenameProject(projectId, newName);

            windowService.Close(this);

            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $RenameProject command.", null));
        }

        private void CancelRenameProject(IClosable window)
        {
            // Clearing the name means a leftover value is not shown if this view model is
            // displayed again.
            NewName = string.Empty;
            windowService.Close(this);

            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $CancelRenameProject command.", null));
        }
    }
}
