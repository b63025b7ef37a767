/*
 * Keeps one sidebar entry for each review item whose Comment is not empty, and shows the entries
 * through a view sorted by page number. Init rebuilds the whole list. CreateComments,
 * UpdateComments and DeleteComments change it one item at a time. Every path ends in
 * RefreshSidebar, which refreshes the view and shows the no-comment text when the list is empty.
 * Each entry gets callbacks that pass its ReviewItem on to OnNavigateToReviewItem or
 * OnNavigateToPage.
 */
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Services.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
namespace ObreLix.ViewModels.Controls
{
    public class CommentSidebarViewModel : ObservableObject
    {
        private readonly ITickmarkStampService tickmarkStampService;
        private readonly ILogger logger;
        private bool noCommentTextVisible;
        /// <summary>
        /// Set by the owner and invoked with the selected entry's ReviewItem. The null-conditional
        /// invoke makes an unset callback do nothing.
        /// </summary>
        public Action<ReviewItem> OnNavigateToReviewItem;
        public Action<ReviewItem> OnNavigateToPage;
        /// <summary>
        /// Built over a sorted LINQ query, not over ItemsViewModels itself. The query raises no
        /// collection-change events, so adds and removes appear only after RefreshSidebar calls
        /// Refresh, which enumerates and sorts the query again.
        /// </summary>
        public ICollectionView Items { get; set; }
        public ObservableCollection<CommentSidebarItemViewModel> ItemsViewModels { get; set; }
        public bool NoCommentTextVisible
        {
            get => noCommentTextVisible;
            set
            {
                _ = SetProperty(ref noCommentTextVisible, value);
            }
        }
        public CommentSidebarViewModel(ITickmarkStampService _tickmarkStampService, ILogger _logger)
        {
            tickmarkStampService = _tickmarkStampService;
            logger = _logger;
            ItemsViewModels = new ObservableCollection<CommentSidebarItemViewModel>();

            // Sorts ascending by ReviewItem.PageNumber, so entries on page 2 come before entries
            // on page 5, whatever order they were added in.
            Items = CollectionViewSource.GetDefaultView(ItemsViewModels.OrderBy(s => s.ReviewItem.PageNumber));
            // The collection is still empty here, so NoCommentTextVisible starts out true.
            RefreshSidebar();
        }
        /// <summary>
        /// This is called when the document is refreshed all comments are removed and recreated as a step in the process.
        /// </summary>
        /// <param name="comments">Comments associated with the current document</param>
        public void Init(IEnumerable<ReviewItem> comments)
        {
            // Replaces the collection instead of clearing it, so the old view still points at the
            // old query and must be rebuilt below.
            ItemsViewModels = new ObservableCollection<CommentSidebarItemViewModel>();
            AddCommentsToSidebar(comments);
            Items = CollectionViewSource.GetDefaultView(ItemsViewModels.OrderBy(s => s.ReviewItem.PageNumber));
            // Raised by hand because Items is an auto-property with no change notification, and
            // the UI must rebind to the new view.
            OnPropertyChanged(nameof(Items));
            RefreshSidebar();
        }
        /// <summary>
        /// Removes comments from the side comment pane based on the sidebar update args
        /// </summary>
        /// <param name="items">The items to be removed from sidebar</param>
        public void DeleteComments(IEnumerable<ReviewItem> items)
        {
            if (!items.Any())
            {
                return;
            }
            DeleteCommentsFromSidebar(items);
        }
        private void DeleteCommentsFromSidebar(IEnumerable<ReviewItem> comments)
        {
            // ToList takes a snapshot first, because removing from ItemsViewModels while the Where
            // query is still enumerating it would throw.
            foreach (var item in ItemsViewModels.Where(k => comments.Contains(k.ReviewItem)).ToList())
            {
                ItemsViewModels.Remove(item);
            }
            RefreshSidebar();
        }
        /// <summary>
        /// Updates comments in the side comment pane based on the sidebar update args
        /// </summary>
        /// <param name="items">The items to be updated in the sidebar</param>
        public void UpdateComments(IEnumerable<ReviewItem> items)
        {
            if (!items.Any())
            {
                return;
            }
            UpdateCommentsInSidebar(items);
        }
        private void UpdateCommentsInSidebar(IEnumerable<ReviewItem> comments)
        {
            // Lazy query over ItemsViewModels, run again each time it is enumerated, including
            // inside the newComments predicate below.
            var itemsToUpdate = ItemsViewModels.Where(k => comments.Contains(k.ReviewItem));
            // Incoming items that have no entry yet. Example: with entries for A and B and input
            // A, B, C, only C is new.
            var newComments = comments.Where(reviewItem => !itemsToUpdate.Select(k => k.ReviewItem).Contains(reviewItem));
            // Entries whose comment is now empty are collected and removed only after the loop,
            // because removing them while itemsToUpdate is enumerating ItemsViewModels would
            // throw.
            List<CommentSidebarItemViewModel> emptyComments = new List<CommentSidebarItemViewModel>();
            foreach (var item in itemsToUpdate)
            {
                if (string.IsNullOrEmpty(item.ReviewItem.Comment))
                {
                    emptyComments.Add(item);
                }
                else
                {
                    item.Refresh();
                }
            }
            // Example: A existing with an empty comment, B existing with text, C new with text, D
            // new and empty. A is removed, B is refreshed, C gets a new entry, and D is ignored.
            foreach (var comment in newComments)
            {
                if (!string.IsNullOrEmpty(comment.Comment))
                {
                    CommentSidebarItemViewModel newCommentItem = new CommentSidebarItemViewModel(comment, tickmarkStampService, logger)
                    {
                        OnItemSelected = new Action<CommentSidebarItemViewModel>(OnItemSelected),
                        OnNavigateToPage = new Action<CommentSidebarItemViewModel>(OnSwitchTestPage)
                    };
                    ItemsViewModels.Add(newCommentItem);
                }
            }
            foreach (var item in emptyComments)
            {
                ItemsViewModels.Remove(item);
            }
            RefreshSidebar();
        }
        public void CreateComments(IEnumerable<ReviewItem> items)
        {
            if (!items.Any())
            {
                return;
            }
            AddCommentsToSidebar(items);
        }
        private void AddCommentsToSidebar(IEnumerable<ReviewItem> comments)
        {
            foreach (var comment in comments)
            {
                // Items with a null or empty Comment get no entry, so tickmark-only items never
                // appear in the sidebar.
                if (!string.IsNullOrEmpty(comment.Comment))
                {
                    CommentSidebarItemViewModel newCommentItem = new CommentSidebarItemViewModel(comment, tickmarkStampService, logger)
                    {
                        OnItemSelected = new Action<CommentSidebarItemViewModel>(OnItemSelected),
                        OnNavigateToPage = new Action<CommentSidebarItemViewModel>(OnSwitchTestPage)
                    };
                    ItemsViewModels.Add(newCommentItem);
                }
            }
            RefreshSidebar();
        }
        private void OnSwitchTestPage(CommentSidebarItemViewModel commentSidebarItemViewModel)
        {
            // A null ReviewItem throws instead of passing null to the owner's callback.
            if (commentSidebarItemViewModel.ReviewItem is null)
            {
                throw new NullReferenceException(nameof(commentSidebarItemViewModel.ReviewItem));
            }
            OnNavigateToPage?.Invoke(commentSidebarItemViewModel.ReviewItem);
        }
        private void OnItemSelected(CommentSidebarItemViewModel commentSidebarItemViewModel)
        {
            if (commentSidebarItemViewModel.ReviewItem is null)
            {
                throw new NullReferenceException(nameof(commentSidebarItemViewModel.ReviewItem));
            }
            OnNavigateToReviewItem?.Invoke(commentSidebarItemViewModel.ReviewItem);
        }
        private void RefreshSidebar()
        {
            Items.Refresh();
            // True only when no entries remain, for example after the last comment is deleted or
            // cleared.
            NoCommentTextVisible = !ItemsViewModels.Any();
        }
    }
}
