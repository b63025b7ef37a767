/*
 * Backs a dialog for choosing where projects are stored, starting from the current ProjectPath in
 * the file storage settings. Picking a folder stores the returned path and, unless the picker was
 * cancelled, runs the apply command with the same window. Apply, cancel and force-quit each record
 * an outcome in ChangeProjectLocationResult and close the window, which the caller reads once the
 * dialog is gone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreLix.Interfaces;
using ObreLix.Models.DataStorage.Interfaces;
using System.Windows;

namespace ObreLix.ViewModels.Dialog
{
    public class ChangeProjectLocationDialogViewModel : ObservableObject
    {
        private readonly IWindowService windowService;
        private readonly IFileStorageSettings storageSettings;
        /// <summary>
        /// Outcome read by the caller after closing. The commands assign this field directly rather
        /// than going through the property.
        /// </summary>
        private ChangeProjectLocationResult changeProjectLocationResult;
        private string projectLocation;
        private RelayCommand<Window>? changeProjectLocationCommand;
        private RelayCommand<Window>? applyProjectLocationCommand;
        private RelayCommand<Window>? cancelCommand;
        private RelayCommand<Window>? forceQuiteCommand;

        public ChangeProjectLocationDialogViewModel(IWindowService _windowService, IFileStorageSettings _storageSettings)
        {
            windowService = _windowService;
            storageSettings = _storageSettings;
            ProjectLocation = storageSettings.ProjectPath;
        }

        public ChangeProjectLocationResult ChangeProjectLocationResult
        {
            get { return changeProjectLocationResult; }
            set { SetProperty(ref changeProjectLocationResult, value); }
        }

        public string ProjectLocation
        {
            get { return projectLocation; }
            set { SetProperty(ref projectLocation, value); }
        }

        /// <summary>
        /// Each command is built on first access and cached by ??=, so later reads return the same
        /// instance.
        /// </summary>
        public RelayCommand<Window> ChangeProjectLocationCommand => changeProjectLocationCommand ??= new RelayCommand<Window>(window =>
        {
            // The returned path replaces ProjectLocation before isCancelled is checked; only the
            // apply step depends on the flag.
            ProjectLocation = windowService.SelectFolderDialog(out bool isCancelled, false);

            if (!isCancelled)
                ApplyProjectLocationCommand.Execute(window);
        });

        public RelayCommand<Window> ApplyProjectLocationCommand => applyProjectLocationCommand ??= new RelayCommand<Window>(window =>
        {
            // The new root path is written only when the default root path is off; otherwise the
            // window just closes and the result field keeps its previous value.
            if (!storageSettings.UseDefaultRootPath)
            {
                storageSettings.SetRootPath(ProjectLocation, true);
                changeProjectLocationResult = ChangeProjectLocationResult.ChangeLocation;
            }

            // The null-conditional lets apply run without a window, for example when it is invoked
            // with a null parameter.
            window?.Close();
        });

        public RelayCommand<Window> CancelCommand => cancelCommand ??= new RelayCommand<Window>(window =>
        {
            changeProjectLocationResult = ChangeProjectLocationResult.Cancelled;
            window.Close();
        });
        public RelayCommand<Window> ForceQuiteCommand => forceQuiteCommand ??= new RelayCommand<Window>(window =>
        {
            changeProjectLocationResult = ChangeProjectLocationResult.ForceQuit;
            window.Close();
        });
    }
}
