using System.Collections.Generic;
using System.Linq;
using IxdeLia.Wpf.CustomControls.ListBoxes.Models;
using log4net;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxdeLia.Wpf.CustomControls.ListBoxes
{
    /// <summary>
    /// Owns the hidden root group that "Select all" binds to, plus the search term used to filter
    /// the tree.
    /// </summary>
    public class CheckBoxListViewModel : ObservableObject
    {
        private CheckBoxGroupViewModel root;

        private string _searchTerm;

        /// <summary>
        /// The root element of the custom check box view model. This is placed to make sure the children input of this
        /// class is not inconsistent. You can use <see cref="AddFolder"/> or <see cref="AddItem"/> to add items to this 
        /// property.
        /// </summary>
        public CheckBoxGroupViewModel Root
        {
            get => this.root;
            set => this.SetProperty(ref this.root, value);
        }

        public string SearchTerm
        {
            get => this._searchTerm;
            set
            {
                // There is no equality check, so every set re-runs the filter and raises change.
                this._searchTerm = value;
                this.ApplyFilter();
                this.OnPropertyChanged(nameof(this.SearchTerm));
            }
        }

        public bool SearchVisibility { get; private set; }

        public bool CheckAllVisibility { get; private set; }

        /// <summary>
        /// Internal usage for automatically add folder for easier input
        /// </summary>
        public CheckBoxListViewModel(bool searchVisibility = false, bool checkAllVisibility = true)
        {
            // The root has no parent and a null logger, and so does any default-built node.
            this.Root = new CheckBoxGroupViewModel(null, new CheckBoxModel("Check All Value"), null);
            this.SearchVisibility = searchVisibility;
            this.CheckAllVisibility = checkAllVisibility;
        }

        /// <summary>
        /// This is also a method to add items to this class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public CheckBoxGroupViewModel AddFolder(string name, ILog logger, CheckBoxGroupViewModel parent = null)
        {
            var checkBoxParentViewModel = parent ?? this.Root;

            var folder = new CheckBoxGroupViewModel(checkBoxParentViewModel, new CheckBoxModel(name), logger);

            // Folders are added unchecked and do not recompute the parent's state, unlike AddItem.
            checkBoxParentViewModel.Items.Add(folder);

            return folder;
        }

        public void AddItems(List<CheckBoxModel> checkBoxModels, ILog logger, CheckBoxGroupViewModel parent = null)
        {
            foreach (var item in checkBoxModels)
            {
                this.AddItem(item, logger, parent);
            }
        }

        public CheckBoxListItemViewModel AddItem(CheckBoxModel checkBoxModel, ILog logger, CheckBoxGroupViewModel parent = null)
        {
            var checkBoxParentViewModel = parent ?? this.Root;

            var item = new CheckBoxListItemViewModel(checkBoxParentViewModel, checkBoxModel, logger);

            checkBoxParentViewModel.Items.Add(item);
            // After each add the parent's tri-state is recomputed so it takes the new child's
            // state into account.
            checkBoxParentViewModel.CheckItemsBoxStateChanged();

            return item;
        }

        /// <summary>
        /// Clear all children under the root.
        /// </summary>
        public void Clear()
        {
            // Only the children are removed; Root keeps its current IsChecked value.
            this.Root.Items.Clear();
        }

        /// <summary>
        /// Deselect all items by setting the root IsChecked to false
        /// </summary>
        public void DeselectAll()
        {
            // This goes through the setter, so every visible child is unchecked as well.
            this.Root.IsChecked = false;
        }

        public bool ContainsItems()
        {
            return this.Root.GetAllItems().Any();
        }

        public IEnumerable<CheckBoxListItemViewModel> GetAllItems()
        {
            return this.Root.GetAllItems().OfType<CheckBoxListItemViewModel>();
        }

        public IEnumerable<CheckBoxListItemViewModel> GetAllSelectedVisibleItems()
        {
            // For checks items both visibility and isChecked should be true
            return this.Root.GetAllSelectedVisibleItems().OfType<CheckBoxListItemViewModel>();
        }

        private void ApplyFilter()
        {
            this.Root.FilterAllItems(this.SearchTerm);
        }
    }
}
