/*
 * Backs the flyout for a single review item, or for a new comment when the item is null. It
 * decides which sections are visible, fills in the comment text, and offers accepted and declined
 * tickmark stamps for the item's type and orientation. The constructor sets read-only mode, then
 * the item, then the stamp and comment state and the remove-button text. ChangeItemStatus records
 * the chosen stamp and tracks recently used custom tickmarks. RotateTickmark turns the local
 * orientation and looks up the stamps again through the tickmark stamp service.
 */
using QualeZo.Extensions;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ObreLix.ViewModels.Controls
{
    public class FlyoutViewModel : ObservableObject
    {
        private readonly ILogger logger;
        private readonly ITickmarkStampService tickmarkStampService;
        private bool showTickmarksSection = true;
        private bool showAutomatedText;
        private TickmarkStampInfo acceptedStamp;
        private TickmarkStampInfo declinedStamp;
        private string maCorrectionButtonText = string.Empty;
        private bool isReferenceListVisible;
        private bool isCommentEnabled;
        private string comment = string.Empty;
        private bool emptyComment;
        private string removeButtonText;
        private TickmarkStampInfo selectedTickmark;
        private List<TickmarkStampInfo> recentlyUsedCustomTickmarks;
        private bool isReadOnly;
        private RelayCommand<TickmarkStampInfo> changeItemStatus;
        private ICommand rotateTickmark;
        public ReviewItem ReviewItem { get; private set; }
        /// <summary>
        /// Local orientation used for stamp lookups. Rotating changes only this value and never
        /// writes it back to ReviewItem.
        /// </summary>
        public ReviewOrientation Orientation { get; set; }
        public FlyoutLocation FlyoutPosition { get; private set; }
        public bool ShowTickmarksSection
        {
            get => showTickmarksSection;
            set
            {
                _ = SetProperty(ref showTickmarksSection, value);
            }
        }
        /// <summary>
        /// Gets a value indicating whether the button flyout visibility.
        /// </summary>
        public bool ShowRotateButton => ReviewItem is not null && ReviewItem.Type == ReviewType.Stamp;
        public string MaCorrectionButtonText
        {
            get => maCorrectionButtonText;
            set
            {
                _ = SetProperty(ref maCorrectionButtonText, value);
            }
        }
        /// <summary>
        /// Gets a value indicating whether the info icon and text visibility.
        /// </summary>
        public bool ShowAutomatedText
        {
            get => showAutomatedText;
            set
            {
                _ = SetProperty(ref showAutomatedText, value);
            }
        }
        /// <summary>
        ///  The positive tickmark stamp to be displayed on the pdf document
        /// </summary>
        public TickmarkStampInfo AcceptedStamp
        {
            get => acceptedStamp;
            set
            {
                _ = SetProperty(ref acceptedStamp, value);
            }
        }
        /// <summary>
        ///  The Negative tickmark stamp to be displayed on the pdf document
        /// </summary>
        public TickmarkStampInfo DeclinedStamp
        {
            get => declinedStamp;
            set
            {
                _ = SetProperty(ref declinedStamp, value);
            }
        }
        /// <summary>
        /// The Visibility of the Reference ListView only visible is there is a reference review item
        /// </summary>
        public bool IsReferenceListVisible
        {
            get => isReferenceListVisible;
            set
            {
                _ = SetProperty(ref isReferenceListVisible, value);
            }
        }
        public bool IsCommentEnabled
        {
            get => isCommentEnabled;
            set
            {
                _ = SetProperty(ref isCommentEnabled, value);
            }
        }
        public string Comment
        {
            get => comment;
            set
            {
                if (ReviewItem is not null)
                {
                    // True when the text exactly matches the item's default comment, so editing
                    // one character hides the info text.
                    ShowAutomatedText = value == ReviewItem.GetDefaultComment();
                }
                // Example: whitespace typed into an editable flyout for a null or Origin item
                // makes EmptyComment true; the same text on an Accepted item leaves it false. The
                // flag reads IsReadOnly and ReviewItem at the time of assignment.
                EmptyComment = string.IsNullOrWhiteSpace(value) && !IsReadOnly && (ReviewItem is null ||
                    (ReviewItem is not null && ReviewItem.Status == ReviewStatus.Origin));
                _ = SetProperty(ref comment, value);
            }
        }
        public bool EmptyComment
        {
            get => emptyComment;
            set
            {
                _ = SetProperty(ref emptyComment, value);
            }
        }
        public string RemoveButtonText
        {
            get => removeButtonText;
            set
            {
                _ = SetProperty(ref removeButtonText, value);
            }
        }
        public TickmarkStampInfo SelectedTickmark
        {
            get => selectedTickmark;
            set
            {
                _ = SetProperty(ref selectedTickmark, value);
            }
        }
        public List<TickmarkStampInfo> RecentlyUsedCustomTickmarks
        {
            get => recentlyUsedCustomTickmarks;
            set
            {
                _ = SetProperty(ref recentlyUsedCustomTickmarks, value);
            }
        }
        public bool IsReadOnly
        {
            get => isReadOnly;
            set
            {
                _ = SetProperty(ref isReadOnly, value);

                // Every assignment re-enables the comment first. Setting the value back to false
                // does not show the tickmarks section again.
                IsCommentEnabled = true;
                if (isReadOnly)
                {
                    ShowTickmarksSection = false;
                    IsCommentEnabled = false;
                }
            }
        }
        public RelayCommand<TickmarkStampInfo> ChangeItemStatus
        {
            get
            {
                if (changeItemStatus is null)
                {
                    // Created lazily and routed through the virtual StatusChanged, so a subclass
                    // can change what choosing a stamp does.
                    changeItemStatus = new RelayCommand<TickmarkStampInfo>((stamp) => { StatusChanged(stamp); });
                }

                return changeItemStatus;
            }
        }
        public ICommand RotateTickmark 
        { 
            get 
            {
                if (rotateTickmark == null)
                {
                    // Created on first use and reused on later reads.
                    rotateTickmark = new RelayCommand(SetTickmarkRotation);
                }
                return rotateTickmark;
            } 
        }
        /// <summary>
        /// These commands are assigned by the owner and stay null until then.
        /// </summary>
        public ICommand OpenCustomTickmarks { get; set; }
        public ICommand Remove { get; set; }
        public ICommand KeyDownCommentHandler { get; set; }
        public FlyoutViewModel(ReviewItem _reviewItem, ITickmarkStampService _tickmarkStampService, FlyoutLocation _flyoutPosition, ILogger _logger, bool _isReadOnly = false)
        {
            logger = _logger;
            tickmarkStampService = _tickmarkStampService;
            tickmarkStampService = _tickmarkStampService;
            FlyoutPosition = _flyoutPosition;
            // Set before ReviewItem and before the comment is filled, so the Comment setter
            // already sees the read-only state when it computes EmptyComment.
            IsReadOnly = _isReadOnly;
            ReviewItem = _reviewItem;
            // Shown only for Reference items that have left Origin status or are original
            // suggestions.
            IsReferenceListVisible = ReviewItem is not null && ReviewItem.Type == ReviewType.Reference && (ReviewItem.Status != ReviewStatus.Origin || ReviewItem.OriginalSuggestion);

            // Suggestions start in the direction of their context items, whatever they held before.
            if (_reviewItem is ReviewItemSuggestion)
            {
                // The result of TrySetOrientation is ignored; Orientation is read back from the
                // item, so it matches the item whether or not the call succeeded.
                _reviewItem.TrySetOrientation(ReviewOrientation.None);
                Orientation = _reviewItem.Orientation;
            }
            InitializeCommentOrReviewItemTargetProperties();
            SetRemoveButtonText();
        }

        private void InitializeCommentOrReviewItemTargetProperties()
        {
            // The && binds tighter than ||, so this branch covers a null item, or an Origin item
            // that is not an original suggestion. Such flyouts act as plain comment editors with
            // no tickmarks.
            if (ReviewItem == null || ReviewItem.Status == ReviewStatus.Origin && !ReviewItem.OriginalSuggestion)
            {
                ShowAutomatedText = false;
                ShowTickmarksSection = false;
                Comment = ReviewItem?.Comment ?? string.Empty;
            }
            else
            {
                if (tickmarkStampService != null)
                {
                    // The recently used list is loaded only when a stamp service was supplied.
                    RecentlyUsedCustomTickmarks = tickmarkStampService.GetRecentlyUsedCustomTickmarks();
                }
                Orientation = ReviewItem.Orientation;
                SetTickmarkStampText(ReviewItem.Type, ReviewItem.Orientation);

                // Suggestions leave Comment at its empty starting value with no tickmark selected.
                // Because the setter never runs, EmptyComment stays false for them.
                if (!ReviewItem.IsSuggestion())
                {
                    Comment = ReviewItem.Comment;
                    SelectedTickmark = tickmarkStampService.GetStampForTickmark(ReviewItem);
                }
            }
        }
        private void SetTickmarkRotation()
        {
            // Each call turns the orientation one step counterclockwise and then looks up the
            // stamp pair for the new orientation.
            Orientation = Orientation.RotateCounterClockwise();
            SetTickmarkStampText(ReviewItem.Type, Orientation);

            // Takes the declined stamp only when the selected tickmark is declined. Otherwise,
            // including when nothing is selected, it takes the accepted stamp.
            var stamp = SelectedTickmark?.Status == ReviewStatus.Declined ? DeclinedStamp : AcceptedStamp;
            UpdateSelectedTickmark(stamp.Text);

            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(RotateTickmark)} command."));
        }
        private void SetTickmarkStampText(ReviewType reviewType, ReviewOrientation orientation)
        {
            // Both stamps are looked up with the same type and orientation, so the pair always
            // matches the current rotation.
            AcceptedStamp = tickmarkStampService.GetStampByReviewParams(reviewType, ReviewStatus.Accepted, orientation);
            DeclinedStamp = tickmarkStampService.GetStampByReviewParams(reviewType, ReviewStatus.Declined, orientation);
        }
        protected virtual void StatusChanged(TickmarkStampInfo stamp)
        {
            SelectedTickmark = stamp;

            // Only custom tickmarks go into the recently used list. The list is then read again so
            // the bound property receives a new value.
            if (tickmarkStampService.IsCustomTickmark(SelectedTickmark))
            {
                tickmarkStampService.AddRecentlyUsedCustomTickmark(SelectedTickmark);
                RecentlyUsedCustomTickmarks = tickmarkStampService.GetRecentlyUsedCustomTickmarks();
            }

            logger?.Log(new LogEntry(LoggingEventType.Information, $"Executed ${nameof(StatusChanged)} command."));
        }
        private void UpdateSelectedTickmark(string stampText)
        {
            // Custom tickmarks and an empty selection are left unchanged. A built-in selection is
            // replaced by a new instance with the rotated text and the same color and status.
            if (SelectedTickmark != null && !tickmarkStampService.IsCustomTickmark(SelectedTickmark))
            {
                SelectedTickmark = new TickmarkStampInfo() { Text = stampText, Color = SelectedTickmark.Color, Status = SelectedTickmark.Status };
            }
        }
        private void SetRemoveButtonText()
        {
            // The checks run in order. Status None gives empty text. A suggestion that is not a
            // comment gets the suggestion wording. A null item or a comment gets the
            // comment-header wording, and anything else gets the tickmark wording. For example, a
            // null item gets the comment-header wording.
            if (ReviewItem != null && ReviewItem.Status == ReviewStatus.None)
            {
                RemoveButtonText = string.Empty;
            }
            else if (ReviewItem != null && ReviewItem.IsSuggestion() && !ReviewItem.IsComment())
            {
                RemoveButtonText = Properties.Resources.Flyout_RemoveButton_Text + " " + Properties.Resources.Flyout_RemoveButton_Suggestion_Text;
            }
            else if (ReviewItem is null || (ReviewItem != null && ReviewItem.IsComment()))
            {
                RemoveButtonText = Properties.Resources.Flyout_RemoveButton_Text + " " + Properties.Resources.Flyout_CommentSection_Header;
            }
            else
            {
                RemoveButtonText = Properties.Resources.Flyout_RemoveButton_Text + " " + Properties.Resources.Flyout_RemoveButton_Tickmark_Text;
            }
        }
    }
}
