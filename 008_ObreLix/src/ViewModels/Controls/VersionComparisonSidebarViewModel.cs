/*
 * Shows review items in a sidebar as VersionCompareSidebarItemViewModel entries. Each entry gets a
 * title by item kind, an alert text by status, an amount text, and a stamp color by status.
 * Callers add items, clear the list and then call SetText themselves, because neither Add nor
 * Clear refreshes the empty-list message. The per-item select and remove commands pass the wrapped
 * ReviewItem to the OnItemSelected and OnItemRemoved callbacks, and removal also drops the entry
 * from Items.
 */
using QualeZo.Models;
using QualeZo.Resources;
using ObreLix.Properties;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Input;

namespace ObreLix.ViewModels.Controls
{
    /// <summary>
    /// Sidebar view model.
    /// </summary>
    public class VersionComparisonSidebarViewModel : ObservableObject
    {
        #region Fields
        /// <summary>
        /// Replacing the collection through Items raises change notification, but every method here
        /// works on whichever instance is current.
        /// </summary>
        private ObservableCollection<VersionCompareSidebarItemViewModel> items;
        private int navigationSelectedIndex;
        private bool isOpen = true;
        private string title;
        private bool showEmptyReviewItemsMessage;
        private string emptyReviewItemsMessageTitle;
        private string emptyReviewItemsMessageSubtitle;
        private ICommand toggleSidebar;
        private IRelayCommand<VersionCompareSidebarItemViewModel> removeItemCommand;
        private IRelayCommand<VersionCompareSidebarItemViewModel> itemSelectedCommand;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets OnItemSelected Action.
        /// </summary>
        public Action<ReviewItem> OnItemSelected { get; set; }

        /// <summary>
        /// Gets or sets OnItemRemoved Action.
        /// </summary>
        public Action<ReviewItem> OnItemRemoved { get; set; }

        /// <summary>
        /// Gets or sets items.
        /// </summary>
        public ObservableCollection<VersionCompareSidebarItemViewModel> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        /// <summary>
        /// Gets or sets IsOpen is tree view is open or closed.
        /// </summary>
        public bool IsOpen
        {
            get => isOpen;
            set => SetProperty(ref isOpen, value);
        }

        /// <summary>
        /// Gets or sets active suggestions / findings view.
        /// </summary>
        public int NavigationSelectedIndex
        {
            get => navigationSelectedIndex;
            set => SetProperty(ref navigationSelectedIndex, value);
        }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether empty message presented.
        /// </summary>
        public bool ShowEmptyReviewItemsMessage
        {
            get => showEmptyReviewItemsMessage;
            set => SetProperty(ref showEmptyReviewItemsMessage, value);
        }

        /// <summary>
        /// Gets or sets empty message title.
        /// </summary>
        public string EmptyReviewItemsMessageTitle
        {
            get => emptyReviewItemsMessageTitle;
            set => SetProperty(ref emptyReviewItemsMessageTitle, value);
        }

        /// <summary>
        /// Gets or sets empty message subtitle.
        /// </summary>
        public string EmptyReviewItemsMessageSubtitle
        {
            get => emptyReviewItemsMessageSubtitle;
            set => SetProperty(ref emptyReviewItemsMessageSubtitle, value);
        }

        /// <summary>
        /// Gets the command triggered when sidebar is opened or closed.
        /// </summary>
        public ICommand ToggleSidebar
        {
            get
            {
                if (toggleSidebar == null)
                {
                    toggleSidebar = new RelayCommand(() =>
                    {
                        // Only flips visibility; unlike the review sidebar, nothing is logged.
                        IsOpen = !IsOpen;
                    });
                }

                return toggleSidebar;
            }
        }

        /// <summary>
        /// Gets the item removed command.
        /// </summary>
        public IRelayCommand<VersionCompareSidebarItemViewModel> RemoveItemCommand => removeItemCommand ?? (removeItemCommand = new RelayCommand<VersionCompareSidebarItemViewModel>(ItemRemoved));

        /// <summary>
        /// Gets the item selected command.
        /// </summary>
        public IRelayCommand<VersionCompareSidebarItemViewModel> ItemSelectedCommand => itemSelectedCommand ?? (itemSelectedCommand = new RelayCommand<VersionCompareSidebarItemViewModel>(ItemSelected));
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionComparisonSidebarViewModel"/> class.
        /// </summary>
        public VersionComparisonSidebarViewModel()
        {
            Items = new ObservableCollection<VersionCompareSidebarItemViewModel>();
        }
        #region methods

        /// <summary>
        /// Add the non transferred item to the sidebar.
        /// </summary>
        /// <param name="reviewItem">the review item</param>
        public void AddNonTransferredItemReviewItem(ReviewItem reviewItem)
        {
            // Appends in call order, with no sorting and no update to the empty message.
            Items.Add(CreateSidebarItem(reviewItem));
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "RemoveRange should be made public")]
        public void Clear()
        {
            // Leaves the empty message as it was until SetText is called.
            Items.Clear();
        }

        /// <summary>
        /// Set the emptyItemText. It is a message displayed when the sidebar is empty.
        /// </summary>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        public void SetText()
        {
            // Only the flag is reset. When items exist, the earlier title and subtitle stay set
            // while the flag is false.
            ShowEmptyReviewItemsMessage = false;
            if (Items.Count == 0)
            {
                ShowEmptyReviewItemsMessage = true;
                EmptyReviewItemsMessageTitle = Properties.Resources.VersionComparision_NoNotification;
                EmptyReviewItemsMessageSubtitle = Properties.Resources.VersionComparision_NoNotificationMessage;
            }
        }

        private VersionCompareSidebarItemViewModel CreateSidebarItem(ReviewItem reviewItem)
        {
            // The stamp is blue for unprocessed items and red for every other status. The review
            // item is kept on the entry so the callbacks can hand it back.
            return new VersionCompareSidebarItemViewModel
            {
                Title = GetTitle(reviewItem),
                Description = GetAlertDescription(reviewItem),
                ModifiedDescription = GetModifiedDescription(reviewItem),
                PageNumber = reviewItem.PageNumber,
                ActualAmount = reviewItem.Amount,
                StampText = reviewItem.Text,
                StampColor = reviewItem.Status == ReviewStatus.Unprocessed ? System.Drawing.Color.Blue : System.Drawing.Color.Red,
                ReviewItem = reviewItem
            };

        }

        private void ItemSelected(VersionCompareSidebarItemViewModel versionCompareSidebarItemViewModel)
        {
            OnItemSelected?.Invoke(versionCompareSidebarItemViewModel.ReviewItem);
        }
        private void ItemRemoved(VersionCompareSidebarItemViewModel versionCompareSidebarItemViewModel)
        {
            // The callback runs before removal, so a handler still finds the entry in Items. The
            // bool result of Remove is discarded.
            OnItemRemoved?.Invoke(versionCompareSidebarItemViewModel.ReviewItem);
            _ = Items.Remove(versionCompareSidebarItemViewModel);
        }

        private string GetModifiedDescription(ReviewItem reviewItem)
        {
            // With a positive page and a non-null target, the resource format receives the amount
            // and the page. Otherwise only the amount is shown, formatted with the current
            // culture; for example, 1234.5 becomes "1234,5" under a German culture.
            if (reviewItem.PageNumber > 0 && reviewItem.Target != null)
            {
                return string.Format(PRIBEVIOResources.VersionCompare_Item_Description, reviewItem.Amount, reviewItem.PageNumber);
            }

            return reviewItem.Amount.ToString(CultureInfo.CurrentCulture);
        }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        private string GetAlertDescription(ReviewItem item)
        {
            // Status Comment gets the comment alert. Every other status, including unprocessed,
            // gets the tickmark alert.
            if (item.Status == ReviewStatus.Comment)
            {
                return PRIBEVIOResources.Alert_CommentNotTransferred;
            }
            else
            {
                return PRIBEVIOResources.Alert_TickmarkNotTransferred;
            }
        }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        private string GetTitle(ReviewItem item)
        {
            // Suggestions, which are ReviewItem instances of the suggestion subtype, get their own
            // title; all other review items share the generic one.
            if (item is QualeZo.Models.FinancialStatements.ReviewItems.ReviewItemSuggestion)
            {
                return PRIBEVIOResources.VersionCompare_Item_Suggestion_Title;
            }
            else
            {
                return PRIBEVIOResources.VersionCompare_Item_Title;
            }
        }
        #endregion
    }
}
