/*
 * Base logic for a tri-state check box tree, where each node keeps its children in Items and a
 * link to its parent group. Checking a node pushes the value down to its visible children. Every
 * change then bubbles up, so each group recomputes true, false or null from its children.
 * Visibility bubbles the same way, and a search filter hides leaves whose name does not match and
 * expands groups that keep visible children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxdeLia.Wpf.CustomControls.ListBoxes.Models;
using log4net;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxdeLia.Wpf.CustomControls.ListBoxes
{
    public abstract class CheckBoxBaseViewModel : ObservableObject
    {
        private string name;
        private string label;
        private bool isEnabled;
        private bool? isChecked;
        private readonly ILog logger;

        /// <summary>
        /// Null for the root built by CheckBoxListViewModel, which also passes no logger, so both
        /// are only used through ?.
        /// </summary>
        private readonly CheckBoxGroupViewModel checkBoxParentViewModel;

        /// <summary>
        /// Turned off while this node writes its own children, so their callbacks into
        /// CheckItemsBoxStateChanged do not recompute and overwrite this node's new value mid-loop.
        /// </summary>
        private bool listenToItemsIsChecked = true;
        private bool isVisible = true;

        public ObservableCollection<CheckBoxBaseViewModel> Items { get; set; } = new ObservableCollection<CheckBoxBaseViewModel>();

        protected CheckBoxBaseViewModel(
            CheckBoxGroupViewModel checkBoxParentViewModel,
            CheckBoxModel checkBoxModel,
            ILog logger)
        {
            this.checkBoxParentViewModel = checkBoxParentViewModel;

            this.name = checkBoxModel.name;
            this.label = checkBoxModel.label ?? checkBoxModel.name;
            this.isChecked = checkBoxModel.isChecked;
            this.isEnabled = checkBoxModel.isEnabled;

            this.logger = logger;
        }

        public string Name
        {
            get => this.name;
            set => SetProperty(ref this.name, value);
        }

        public string Label
        {
            get => this.label;
            set => SetProperty(ref this.label, value);
        }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set => SetProperty(ref this.isEnabled, value);
        }

        public bool? IsChecked
        {
            get => this.isChecked;
            set
            {
                if (this.isChecked == value)
                {
                    return;
                }

                this.isChecked = value;

                try
                {
                    // Pushes the value down first, then lets the parent recompute; an exception
                    // from either is logged and swallowed, and the notification below is still
                    // raised.
                    this.SetValueForAllCheckBoxItems(value);
                    this.checkBoxParentViewModel?.CheckItemsBoxStateChanged();
                }
                catch (Exception ex)
                {
                    this.logger?.Error(nameof(this.IsChecked), ex);
                }

                this.OnPropertyChanged(nameof(this.IsChecked));
            }
        }

        /// <summary>
        /// Need to check if at least one is checked in Items list.
        /// if only all the visible fields are checked, then parent should be checked too
        /// </summary>
        public void CheckItemsBoxStateChanged()
        {
            // A hidden group is skipped, so a group hidden by a filter keeps its last state.
            if (!this.listenToItemsIsChecked || !this.isVisible)
            {
                return;
            }

            // Checked in order: false if every child, or every visible child, is false; true if
            // every child, or every visible child, is true; otherwise null, and a null child
            // counts as neither. No children, or no visible ones, gives false. Example: visible A
            // true, visible B true and hidden C false gives true; with B null it gives null.
            if (this.Items.All(item => item.IsChecked == false) ||
                this.Items.Where(item => item.isVisible).All(item => item.IsChecked == false))
            {
                // The field is written instead of IsChecked, so the recomputed value is not pushed
                // back down to the children.
                this.isChecked = false;
                this.OnPropertyChanged(nameof(this.IsChecked));
            }
            else if (this.Items.All(item => item.IsChecked.GetValueOrDefault()) ||
                this.Items.Where(item => item.isVisible).All(item => item.IsChecked.GetValueOrDefault()))
            {
                this.isChecked = true;
                this.OnPropertyChanged(nameof(this.IsChecked));
            }
            else
            {
                this.isChecked = null;
                this.OnPropertyChanged(nameof(this.IsChecked));
            }

            this.checkBoxParentViewModel?.CheckItemsBoxStateChanged();
        }

        public bool IsVisible
        {
            get => this.isVisible;
            set
            {
                // SetProperty returns true only on a real change, so the parent is told only then.
                if (SetProperty(ref this.isVisible, value) != false)
                {
                    try
                    {
                        this.checkBoxParentViewModel?.CheckItemsBoxVisibilityChanged();
                    }
                    catch (Exception ex)
                    {
                        this.logger?.Error(nameof(this.isVisible), ex);
                    }
                }
            }
        }

        public void CheckItemsBoxVisibilityChanged()
        {
            // A group is visible exactly when any direct child is, and hidden when it has none;
            // the next line notifies the parent again even if nothing changed.
            this.IsVisible = this.Items.Any(item => item.IsVisible);
            this.checkBoxParentViewModel?.CheckItemsBoxVisibilityChanged();
        }

        /// <summary>
        /// Depth-first flattening that returns leaf items only; groups are walked but never added.
        /// </summary>
        internal List<CheckBoxBaseViewModel> GetAllItems()
        {
            var result = new List<CheckBoxBaseViewModel>();
            foreach (var item in this.Items)
            {
                // if it is a item i.e. not group then add it in
                if (item is CheckBoxListItemViewModel _)
                {
                    result.Add(item);
                }
                else
                {
                    result.AddRange(item.GetAllItems());
                }
            }

            return result;
        }

        internal List<CheckBoxBaseViewModel> GetAllSelectedVisibleItems()
        {
            var result = new List<CheckBoxBaseViewModel>();
            foreach (var item in this.Items)
            {
                // if it is a item i.e. not group then add it in independent of filter
                if (item is CheckBoxListItemViewModel checkBoxListItemViewModel)
                {
                    // A leaf counts only when it is checked (null counts as unchecked) and
                    // visible; groups are searched whatever their own state or visibility.
                    if (checkBoxListItemViewModel.isChecked.GetValueOrDefault() && checkBoxListItemViewModel.isVisible)
                    {
                        result.Add(item);
                    }
                }
                else
                {
                    result.AddRange(item.GetAllSelectedVisibleItems());
                }
            }

            return result;
        }

        internal void FilterAllItems(string searchTerm)
        {
            foreach (var item in this.Items)
            {
                // if it is a item i.e. not group then add it in
                if (item is CheckBoxListItemViewModel checkBoxListItemViewModel)
                {
                    if (string.IsNullOrEmpty(searchTerm))
                    {
                        checkBoxListItemViewModel.IsVisible = true;
                    }
                    else
                    {
                        // Case-insensitive substring match on Name, not Label: 'app' keeps 'Apple'
                        // and 'Pineapple'. The IsVisible setter bubbles the change up through
                        // CheckItemsBoxVisibilityChanged.
                        checkBoxListItemViewModel.IsVisible = checkBoxListItemViewModel.Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
                    }

                    // Runs after the visibility change, so this group's state reflects only its
                    // visible children.
                    this.CheckItemsBoxStateChanged();
                }
                else
                {
                    item.FilterAllItems(searchTerm);
                    if (item is CheckBoxGroupViewModel checkBoxGroupViewModel)
                    {
                        // Groups with any visible direct child are expanded; nothing here
                        // collapses a group.
                        if (checkBoxGroupViewModel.Items.Any(x => x.isVisible))
                        {
                            checkBoxGroupViewModel.IsExpanded = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If parent's IsChecked is set, then all its children should be set. If false then false and if true then only
        /// visible field should be true.
        /// </summary>
        /// <param name="value"></param>
        private void SetValueForAllCheckBoxItems(bool? value)
        {
            // Only visible children change, and hidden ones keep their value. Each child gets true
            // only when value is true and the child is enabled, so null and false both uncheck. A
            // child group's setter recurses into its own children.
            this.listenToItemsIsChecked = false;
            foreach (var item in this.Items)
            {
                if (item.isVisible)
                {
                    item.IsChecked = value.GetValueOrDefault() && item.IsEnabled;
                }
            }

            this.listenToItemsIsChecked = true;
        }
    }
}
