/*
 * Holds the display data for one project entry in a list and turns its four commands into calls on
 * callbacks that the owning code assigns. Each data property goes through SetProperty, which
 * stores the value and raises PropertyChanged only when the new value differs from the old one.
 * Commands are created lazily and cached, and they do nothing beyond invoking their callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Drawing;
using System.Windows.Input;

namespace ObreLix.ViewModels
{
    public class ProjectItemViewModel : ObservableObject
    {
        private string id;
        private Image thumbnail;
        private string name;
        private DateTime created;
        private DateTime updated;
        private string path;

        private ICommand openExistingProjectCommand;
        private ICommand exportCommand;
        private ICommand renameCommand;
        private ICommand deleteCommand;

        /// <summary>
        /// These callbacks are filled in by whoever builds the item; when one is left null its
        /// command does nothing, because each command uses a null-conditional invoke.
        /// </summary>
        public Action<ProjectItemViewModel> OnExport { get; set; }
        public Action<ProjectItemViewModel> OnRename { get; set; }
        public Action<ProjectItemViewModel> OnDelete { get; set; }
        /// <summary>
        /// Unlike the other callbacks, this one receives only the Id string and not the item
        /// itself.
        /// </summary>
        public Action<string> OnOpenExistingProject { get; set; }
        public string Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }
        public Image Thumbnail
        {
            get => thumbnail;
            set => SetProperty(ref thumbnail, value);
        }
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }
        public DateTime Created
        {
            get => created;
            set => SetProperty(ref created, value);
        }
        public DateTime Updated
        {
            get => updated;
            set => SetProperty(ref updated, value);
        }
        public string Path
        {
            get => path;
            set => SetProperty(ref path, value);
        }
        public ICommand OpenExistingProjectCommand
        {
            // The ?? assignment builds the command on first read only; later reads return the
            // cached instance.
            get => openExistingProjectCommand ?? (openExistingProjectCommand = new RelayCommand(() =>
            {
                OnOpenExistingProject?.Invoke(Id);
            }));
        }
        public ICommand ExportCommand
        {
            get => exportCommand ?? (exportCommand = new RelayCommand(() =>
            {
                OnExport?.Invoke(this);
            }));
        }
        public ICommand RenameCommand
        {
            get => renameCommand ?? (renameCommand = new RelayCommand(() =>
            {
                OnRename?.Invoke(this);
            }));
        }
        public ICommand DeleteCommand
        {
            get => deleteCommand ?? (deleteCommand = new RelayCommand(() =>
            {
                OnDelete?.Invoke(this);
            }));
        }
    }
}
