/*
 * Drives a review sidebar with two tabs, suggestions (index 0) and findings (index 1), each backed
 * by an ObservableCollection of ReviewSidebarItemViewModel that the view sees through a default
 * ICollectionView. Callers add, update and remove review items through the public methods. Every
 * insert goes through AddReviewItemToCollection, which keeps each list ordered by page number and
 * then by TargetLocation.Top. After a change to the lists, the tab or the filter, SetText
 * recomputes the empty-list message from what the views currently yield, so it can only run once
 * Suggestions and Findings exist. For mathematical accuracy reviews, a deviation threshold typed
 * into FilterValue and committed by ApplyFilter hides suggestions whose deviation is too small.
 * Selection, filter and findings changes go out through the OnNavigateToReviewItem, OnApplyFilter
 * and OnFindingsChanged callbacks.
 */
using QualeZo;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using ObreLix.Interfaces;
using ObreLix.Properties;
using ObreLix.Services.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace ObreLix.ViewModels.Controls
{
    /// <summary>
    /// Sidebar view model.
    /// </summary>
    public class ReviewSidebarViewModel : ObservableObject
    {
        #region Filds
        /// <summary>
        /// Backing lists for the two tabs. The public Suggestions and Findings views wrap these, so
        /// items are added and removed here and never through the views.
        /// </summary>
        private ObservableCollection<ReviewSidebarItemViewModel> suggestionsSource;
        private ObservableCollection<ReviewSidebarItemViewModel> findingsSource;
        private readonly ILogger logger;
        private readonly ITickmarkStampService tickmarkStampService;
        /// <summary>
        /// 0 selects the suggestions tab and 1 the findings tab; SetText shows no empty message for
        /// any other value.
        /// </summary>
        private int navigationSelectedIndex;
        private bool isOpen = true;
        private string title;
        /// <summary>
        /// Raw text of the deviation filter input, kept as a string so it can be blank or
        /// non-numeric until ApplyFilter parses it.
        /// </summary>
        private string filterValue = "0";
        private bool showEmptyReviewItemsMessage;
        private string emptyReviewItemsMessageTitle;
        private string emptyReviewItemsMessageSubtitle;
        private ICommand validateFilterInputField;
        private ICommand toggleSidebar;
        private ICommand switchToFindings;
        private ICommand switchToSuggestions;

        /// <summary>
        /// Action used for navigate to a ReviewItem.
        /// </summary>
        public Action<ReviewItem> OnNavigateToReviewItem;

        /// <summary>
        /// Action used for apply the filter value to MA ReviewItems.
        /// </summary>
        public Action<long> OnApplyFilter;

        /// <summary>
        /// the filter Command
        /// </summary>
        private RelayCommand applyFilter;

        /// <summary>
        /// In read-only mode both tab headers are hidden and the sidebar moves to the findings tab;
        /// see IsReadonly.
        /// </summary>
        private bool isReadOnly;
        private bool showSuggestionHeader;
        private bool showFindingsHeader;
        /// <summary>
        /// Empty-list messages, built once in the constructor with the review type's description
        /// and picked by SetText.
        /// </summary>
        private readonly string allSuggestionsAreProcessed;
        private readonly string noFindingsYet;
        private readonly string noSuggestions;
        #endregion

        #region Properties
        /// <summary>
        /// OnFindingsChanged Action.
        /// </summary>
        public Action OnFindingsChanged { get; set; }

        /// <summary>
        /// Gets or sets Suggestions.
        /// </summary>
        public ICollectionView Suggestions { get; set; }

        /// <summary>
        /// Gets or sets Findings.
        /// </summary>
        public ICollectionView Findings { get; set; }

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
            set
            {
                // Only a real change re-raises ShowFilter, which depends on the selected tab.
                // SetText is not run here, so the switch commands call it themselves after
                // changing the index.
                if (SetProperty(ref navigationSelectedIndex, value))
                {
                    OnPropertyChanged(nameof(ShowFilter));
                }
            }
        }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                // ShowFilter compares Title with the mathematical accuracy title resource, so
                // changing the title can flip whether the filter is shown.
                if (SetProperty(ref title, value))
                {
                    OnPropertyChanged(nameof(ShowFilter));
                }
            }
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
        /// Gets the validate filter input field value.
        /// </summary>
        public ICommand ValidateFilterInputField
        {
            get
            {
                if (validateFilterInputField == null)
                {
                    // Resets a cleared filter box to "0" so FilterValue does not stay empty after
                    // validation. Other text, even non-numeric, is left as it is for ApplyFilter
                    // to reject.
                    validateFilterInputField = new RelayCommand(() =>
                    {
                        if (string.IsNullOrEmpty(FilterValue))
                        {
                            FilterValue = "0";
                        }
                    });
                }

                return validateFilterInputField;
            }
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
                        // Flips visibility and logs the command. The logger may be null, so every
                        // log call here uses the null-conditional operator.
                        IsOpen = !IsOpen;
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ToggleSidebar command."));
                    });
                }

                return toggleSidebar;
            }
        }

        /// <summary>
        /// Gets the command that switches to the findings view.
        /// </summary>
        public ICommand SwitchToFindings
        {
            get
            {
                if (switchToFindings == null)
                {
                    // Switches to findings and then recomputes the empty message, because the
                    // message text differs between the two tabs.
                    switchToFindings = new RelayCommand(() =>
                    {
                        NavigationSelectedIndex = 1;
                        SetText();
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $SwitchToFindings command."));
                    });
                }

                return switchToFindings;
            }
        }

        /// <summary>
        /// Gets the command that switches to the suggestions view.
        /// </summary>
        public ICommand SwitchToSuggestions
        {
            get
            {
                if (switchToSuggestions == null)
                {
                    switchToSuggestions = new RelayCommand(() =>
                    {
                        NavigationSelectedIndex = 0;
                        SetText();
                        logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $SwitchToSuggestions command."));
                    });
                }

                return switchToSuggestions;
            }
        }

        /// <summary>
        /// Gets filter command.
        /// </summary>
        public RelayCommand ApplyFilterCommand
        {
            get
            {
                if (applyFilter == null)
                {
                    // Created lazily, once. FilterValue's setter also reads this property, so the
                    // command already exists the first time the filter text is set.
                    applyFilter = new RelayCommand(ApplyFilter);
                }

                return applyFilter;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether sidebar is readonly.
        /// </summary>
        public bool IsReadonly
        {
            get => isReadOnly;
            set
            {
                // Assigning the current value returns at once, so repeated true assignments do not
                // force the findings tab or rerun SetText.
                if (isReadOnly == value)
                {
                    return;
                }

                isReadOnly = value;
                OnPropertyChanged(nameof(ShowFilter));
                // Both headers follow the inverse of read-only. Entering read-only also moves to
                // the findings tab (1) and refreshes the message; leaving read-only restores the
                // headers but keeps the current tab.
                ShowSuggestionsHeader = !isReadOnly;
                ShowFindingsHeader = !isReadOnly;
                if (isReadOnly)
                {
                    NavigationSelectedIndex = 1;
                    SetText();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether Suggestions header is visible.
        /// </summary>
        public bool ShowSuggestionsHeader
        {
            get => showSuggestionHeader;
            set => SetProperty(ref showSuggestionHeader, value, nameof(ShowSuggestionsHeader));
        }

        /// <summary>
        /// Gets or sets a value indicating whether Findings header is visible.
        /// </summary>
        public bool ShowFindingsHeader
        {
            get => showFindingsHeader;
            set => SetProperty(ref showFindingsHeader, value, nameof(ShowFindingsHeader));
        }
        /// <summary>
        /// Gets a value indicating whether to show the filter.
        /// </summary>
        public bool ShowFilter => Title == Properties.Resources.ReviewSidebar_Title_MA && NavigationSelectedIndex == 0 && !isReadOnly;

        /// <summary>
        /// Gets or sets the filter value.
        /// </summary>
        public string FilterValue
        {
            get => filterValue;

            set
            {
                // The command's can-execute state is re-queried on every assignment, even when
                // SetProperty found the value unchanged.
                SetProperty(ref filterValue, value);
                ApplyFilterCommand.NotifyCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets or sets the current deviation.
        /// </summary>
        public long CurrentDeviation { get; set; }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ReviewSidebarViewModel"/> class.
        /// </summary>
        /// <param name="_title">Sidebar Title.</param>
        /// <param name="_reviewType">Sidebar review type.</param>
        /// <param name="_tickmarkStampService">Tickmark Stamp service.</param>
        /// <param name="_logger">The logging service instance.</param>
        public ReviewSidebarViewModel(string _title, ReviewType _reviewType, ITickmarkStampService _tickmarkStampService, ILogger _logger)
        {
            // Headers start visible; IsReadonly inverts them later.
            ShowSuggestionsHeader = true;
            ShowFindingsHeader = true;
            tickmarkStampService = _tickmarkStampService;
            logger = _logger;
            // Title is assigned before the views exist. Its setter only raises ShowFilter, which
            // does not touch the views.
            Title = _title;
            suggestionsSource = new ObservableCollection<ReviewSidebarItemViewModel>();
            findingsSource = new ObservableCollection<ReviewSidebarItemViewModel>();
            // Both suggestion messages insert the review type's description through a format
            // placeholder in the resource text.
            allSuggestionsAreProcessed = string.Format(Properties.Resources.ReviewSidebar_AllSuggestionsAreProcessed, _reviewType.GetDescription());
            noSuggestions = string.Format(Properties.Resources.ReviewSidebar_NoSuggestions, _reviewType.GetDescription());
            noFindingsYet = Properties.Resources.ReviewSidebar_NoFindingsYet + Environment.NewLine + Properties.Resources.ReviewSidebar_NoFindingsYet_Description;

            //To show the Findings Header only
            if (isReadOnly)
            {
                NavigationSelectedIndex = 1;
            }

            // The views are created before SetText runs, because SetText enumerates them. The
            // filter is attached only for mathematical accuracy reviews, so for other review types
            // every suggestion is visible.
            Suggestions = CollectionViewSource.GetDefaultView(suggestionsSource);
            if (_reviewType == ReviewType.MathematicalAccuracy)
            {
                Suggestions.Filter = Filter;
            }
            Findings = CollectionViewSource.GetDefaultView(findingsSource);
            // Sets the first empty message. With both lists empty and tab 0 selected, this gives
            // the no-suggestions text.
            SetText();
        }

        #region Methods
        /// <summary>
        /// Adds the acceptable suggestions and the unprocessed MA suggestions with a deviation as Suggestions.
        /// </summary>
        /// <param name="suggestions">List of ReviewItemSuggestions that shall be displayed as Suggestions.</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        public virtual void AddSuggestions(List<ReviewItemSuggestion> suggestions)
        {
            if (suggestions == null)
            {
                throw new ArgumentNullException(nameof(suggestions));
            }

            foreach (ReviewItemSuggestion suggestion in suggestions)
            {
                // Lists only accepted suggestions, or unprocessed mathematical accuracy
                // suggestions with a non-zero deviation. For example, an unprocessed one with
                // deviation 0 is skipped, and so is any suggestion in another status. Each kept
                // item goes in at its sorted position.
                if (suggestion.Status == ReviewStatus.Accepted ||
                  (suggestion.Type == ReviewType.MathematicalAccuracy && suggestion.Status == ReviewStatus.Unprocessed && suggestion.Deviation != decimal.Zero))
                {
                    AddSuggestionItem(suggestion);
                }
            }

            // The message is recomputed once after the whole batch, not once per item.
            SetText();
        }

        /// <summary>
        /// Adds ReviewItemSuggestion as Suggestions.
        /// </summary>
        /// <param name="reviewItemSuggestion">ReviewItemSuggestion that shall be displayed as Suggestions.</param>
        public virtual void AddSuggestion(ReviewItemSuggestion reviewItemSuggestion)
        {
            if (reviewItemSuggestion == null)
            {
                throw new ArgumentNullException(nameof(reviewItemSuggestion));
            }

            // Unlike AddSuggestions, no status or deviation check is made; any suggestion passed
            // in is listed.
            AddSuggestionItem(reviewItemSuggestion);
            SetText();
        }

        /// <summary>
        /// Removes a ReviewItemSuggestion from Suggestions.
        /// </summary>
        /// <param name="reviewItemSuggestion">ReviewItemSuggestion that will be removed from Suggestions.</param>
        public virtual void RemoveSuggestion(ReviewItemSuggestion reviewItemSuggestion)
        {
            if (reviewItemSuggestion == null)
            {
                throw new ArgumentNullException(nameof(reviewItemSuggestion));
            }

            // Matches with == against the wrapped review item, not against the sidebar item.
            var item = suggestionsSource.FirstOrDefault(ds => ds.ReviewItem == reviewItemSuggestion);

            if (item == null)
            {
                // Removing a suggestion that is not listed throws here, whereas RemoveFinding
                // ignores unknown items.
                throw new InvalidOperationException($"reviewItemSuggestion was not found in Suggestions");
            }

            suggestionsSource.Remove(item);
            SetText();
        }

        /// <summary>
        /// Removes a ReviewItemSuggestion from Suggestions collection.
        /// </summary>
        /// <param name="reviewItemSuggestions">List of ReviewItemSuggestions that will be removed from Suggestions.</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        public virtual void RemoveSuggestions(List<ReviewItemSuggestion> reviewItemSuggestions)
        {
            if (reviewItemSuggestions == null)
            {
                throw new ArgumentNullException(nameof(reviewItemSuggestions));
            }

            // An empty list returns before SetText, so the message is left as it was.
            if (!reviewItemSuggestions.Any())
            {
                return;
            }

            foreach (ReviewItemSuggestion reviewItemSuggestion in reviewItemSuggestions)
            {
                // If an item is missing, the exception leaves the earlier items already removed,
                // and SetText does not run.
                var item = suggestionsSource.FirstOrDefault(ds => ds.ReviewItem == reviewItemSuggestion);

                if (item == null)
                {
                    throw new InvalidOperationException($"One of reviewItemSuggestions was not found in Suggestions");
                }

                suggestionsSource.Remove(item);
            }

            SetText();
        }

        /// <summary>
        /// Adds the new Findings.
        /// </summary>
        /// <param name="reviewItems">List of ReviewItems that shall be displayed as Findings.</param>
        public virtual void AddFindings(List<ReviewItem> reviewItems)
        {
            if (reviewItems == null)
            {
                throw new ArgumentNullException(nameof(reviewItems));
            }

            if (!reviewItems.Any())
            {
                return;
            }

            // Unlike AddSuggestions, every item is added without a status check, and the findings
            // view has no filter.
            foreach (ReviewItem reviewItem in reviewItems)
            {
                AddFindingItem(reviewItem);
            }

            SetText();
            // Listeners hear of a change only when at least one finding was added, because the
            // empty case returned earlier.
            OnFindingsChanged?.Invoke();
        }

        /// <summary>
        /// Adds a ReviewItem to Findings collection.
        /// </summary>
        /// <param name="reviewItem">ReviewItem that shall be displayed as Finding.</param>
        public virtual void AddFinding(ReviewItem reviewItem)
        {
            if (reviewItem == null)
            {
                throw new ArgumentNullException(nameof(reviewItem));
            }

            AddFindingItem(reviewItem);
            SetText();
            OnFindingsChanged?.Invoke();
        }
        /// <summary>
        /// Updates Finding Item
        /// </summary>
        /// <param name="reviewItem">the Review Item</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        public virtual void UpdateFinding(ReviewItem reviewItem)
        {
            if (reviewItem == null)
            {
                throw new ArgumentNullException(nameof(reviewItem));
            }

            // An empty findings list returns silently, but a non-empty list that lacks the item
            // throws.
            if (findingsSource == null || !findingsSource.Any())
            {
                return;
            }

            var findingViewModel = findingsSource.FirstOrDefault(rsivm => rsivm.ReviewItem == reviewItem);

            if (findingViewModel == null)
            {
                throw new InvalidOperationException($"One of reviewItem was not found in Findings");
            }

            // Copies the comment, text and deviation onto the existing sidebar item in place. The
            // item's position is not re-sorted, and SetText is not needed because the count is
            // unchanged.
            findingViewModel.Description = reviewItem.Comment;
            findingViewModel.StampText = reviewItem.Text;
            findingViewModel.Deviation = reviewItem.Deviation;
            OnFindingsChanged?.Invoke();
        }
        /// <summary>
        /// Updates a suggestion
        /// </summary>
        /// <param name="suggestion">the suggestion</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        public virtual void UpdateSuggestion(ReviewItemSuggestion suggestion)
        {
            if (suggestion == null)
            {
                throw new ArgumentNullException(nameof(suggestion));
            }

            if (suggestionsSource == null || !suggestionsSource.Any())
            {
                return;
            }

            var suggestionViewModel = suggestionsSource.FirstOrDefault(rsivm => rsivm.ReviewItem == suggestion);

            if (suggestionViewModel == null)
            {
                throw new InvalidOperationException($"One of suggestion was not found in Suggestions");
            }

            // Suggestions take their description from GetIncorrectDescription, not from a comment.
            suggestionViewModel.Description = suggestion.GetIncorrectDescription(); ;
            suggestionViewModel.StampText = suggestion.Text;
            suggestionViewModel.Deviation = suggestion.Deviation;

            // Refresh re-runs the deviation filter, because the new Deviation may now hide or
            // reveal this suggestion. The empty message is not recomputed here.
            Suggestions.Refresh();
        }

        /// <summary>
        /// Removes a ReviewItem from Findings collection.
        /// </summary>
        /// <param name="reviewItem">ReviewItem that will be removed from Findings.</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        public virtual void RemoveFinding(ReviewItem reviewItem)
        {
            // A null item or one that is not listed is ignored, unlike the suggestion removal
            // methods, which throw.
            if (reviewItem == null)
            {
                return;
            }

            var item = findingsSource.FirstOrDefault(k => k.ReviewItem == reviewItem);

            if (item == null)
            {
                return;
            }

            findingsSource.Remove(item);
            SetText();
            OnFindingsChanged?.Invoke();
        }

        /// <summary>
        /// Removes a ReviewItem from Findings collection.
        /// </summary>
        /// <param name="reviewItems">List of ReviewItems that will be removed from Findings.</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Will be translated later")]
        public virtual void RemoveFindings(List<ReviewItem> reviewItems)
        {
            // Items are removed one at a time. A null or missing item throws after earlier ones
            // are already gone, and then neither SetText nor OnFindingsChanged runs.
            foreach (ReviewItem reviewItem in reviewItems)
            {
                if (reviewItem == null)
                {
                    throw new ArgumentNullException(nameof(reviewItem));
                }

                var item = findingsSource.FirstOrDefault(k => k.ReviewItem == reviewItem);

                if (item == null)
                {
                    throw new InvalidOperationException();
                }

                findingsSource.Remove(item);
            }

            SetText();
            OnFindingsChanged?.Invoke();
        }

        /// <summary>
        /// Checks if Findings contain the item or not.
        /// </summary>
        /// <param name="reviewItem">The review item.</param>
        /// <returns>True if Findings contain the item, otherwise false.</returns>
        public bool ContainsFinding(ReviewItem reviewItem)
        {
            // Uses the same == match on the wrapped review item as the removal methods.
            return findingsSource.Any(k => k.ReviewItem == reviewItem);
        }

        /// <summary>
        /// Set the emptyItemText. It is a message displayed when Suggestions / Findings is empty.
        /// </summary>
        private void SetText()
        {
            // The title is always cleared; only the subtitle carries the message text.
            EmptyReviewItemsMessageTitle = string.Empty;
            ShowEmptyReviewItemsMessage = false;

            // Enumerating an ICollectionView yields only the items that pass its filter. So if the
            // deviation threshold hides every suggestion, the suggestions tab counts as empty.
            bool isSuggestionsEmpty = !Suggestions.Cast<object>().Any();
            bool isFindingsEmpty = !Findings.Cast<object>().Any();
            if (NavigationSelectedIndex == 0)
            {
                if (isSuggestionsEmpty)
                {
                    ShowEmptyReviewItemsMessage = true;
                    // On the suggestions tab, existing findings mean the processed message is
                    // shown. When both lists are empty, the no-suggestions message is shown
                    // instead.
                    if (!isFindingsEmpty)
                    {
                        EmptyReviewItemsMessageSubtitle = allSuggestionsAreProcessed;
                    }
                    else
                    {
                        EmptyReviewItemsMessageSubtitle = noSuggestions;
                    }
                }
            }
            else if (NavigationSelectedIndex == 1)
            {
                if (isFindingsEmpty)
                {
                    ShowEmptyReviewItemsMessage = true;
                    EmptyReviewItemsMessageSubtitle = noFindingsYet;
                }
            }
        }

        private void OnItemSelected(ReviewSidebarItemViewModel reviewSidebarItemViewModel)
        {
            if (reviewSidebarItemViewModel.ReviewItem == null)
            {
                // A sidebar item without a review item raises NullReferenceException instead of
                // calling back.
                throw new NullReferenceException(nameof(reviewSidebarItemViewModel.ReviewItem));
            }

            OnNavigateToReviewItem?.Invoke(reviewSidebarItemViewModel.ReviewItem);
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $OnItemSelected action."));
        }

        private void ApplyFilter()
        {
            // Blank input counts as threshold 0. Assigning FilterValue raises its change
            // notification and re-queries the command.
            if (string.IsNullOrWhiteSpace(FilterValue))
            {
                FilterValue = "0";
            }

            // Non-numeric or out-of-range text returns without changing CurrentDeviation or
            // raising anything.
            if (!long.TryParse(FilterValue, out long filterValue))
            {
                return;
            }

            // Re-entering the current threshold is skipped, so the callback and refresh run only
            // on a real change. For example, entering 12 twice acts once.
            if (filterValue == CurrentDeviation)
            {
                return;
            }

            // Order matters here. CurrentDeviation must be set before Refresh because Filter reads
            // it, and SetText must follow Refresh so the empty check sees the newly filtered view.
            CurrentDeviation = filterValue;
            OnApplyFilter?.Invoke(filterValue);
            Suggestions.Refresh();
            SetText();
            logger?.Log(new LogEntry(LoggingEventType.Information, "Executed $ApplyFilter action."));
        }

        /// <summary>
        /// Decides the visibility of each suggestion. Objects of other types pass, items without a
        /// review item are hidden, and items of any review type other than mathematical accuracy
        /// always pass.
        /// </summary>
        private bool Filter(object obj)
        {
            if (obj is ReviewSidebarItemViewModel reviewSidebarItemViewModel)
            {
                if (reviewSidebarItemViewModel.ReviewItem == null)
                {
                    return false;
                }

                if (reviewSidebarItemViewModel.ReviewItem.Type != ReviewType.MathematicalAccuracy)
                {
                    return true;
                }

                // A positive threshold keeps only items whose absolute deviation is strictly
                // larger. With CurrentDeviation 10, deviations of -12 and 11 stay, while 10 and -3
                // are hidden. A zero or negative threshold hides only items with zero deviation.
                if (CurrentDeviation > 0)
                {
                    return Math.Abs(reviewSidebarItemViewModel.Deviation) > Math.Abs(CurrentDeviation);

                }
                else
                {
                    return Math.Abs(reviewSidebarItemViewModel.Deviation) > decimal.Zero;
                }
            }

            return true;
        }

        private void AddSuggestionItem(ReviewItemSuggestion reviewItemSuggestion)
        {
            // true marks the new item as a suggestion; false is used for findings.
            ReviewSidebarItemViewModel reviewSidebarItemViewModel = CreateReviewSidebarItemViewModel(reviewItemSuggestion, true);
            AddReviewItemToCollection(reviewSidebarItemViewModel, suggestionsSource);
        }

        private void AddFindingItem(ReviewItem reviewItem)
        {
            ReviewSidebarItemViewModel reviewSidebarItemViewModel = CreateReviewSidebarItemViewModel(reviewItem, false);
            AddReviewItemToCollection(reviewSidebarItemViewModel, findingsSource);
        }

        private ReviewSidebarItemViewModel CreateReviewSidebarItemViewModel(ReviewItem reviewItem, bool isSuggestion)
        {
            // Every sidebar item is wired to OnItemSelected, which forwards its review item to
            // OnNavigateToReviewItem.
            return new ReviewSidebarItemViewModel(reviewItem, tickmarkStampService, isSuggestion)
            {
                OnItemSelected = new Action<ReviewSidebarItemViewModel>(OnItemSelected)
            };
        }

        private void AddReviewItemToCollection(ReviewSidebarItemViewModel item, ObservableCollection<ReviewSidebarItemViewModel> collection)
        {
            // Inserts before the first existing item that sorts after the new one, keeping the
            // order by page and then by Top. For example, with pages 1 and 3 listed, a page 2 item
            // goes in at index 1. When page and Top are equal, the new item goes after the
            // existing ones.
            for (int i = 0; i < collection.Count; ++i)
            {
                if (ComesAfter(collection[i], item))
                {
                    collection.Insert(i, item);
                    return;
                }
            }

            collection.Add(item);
        }

        private bool ComesAfter(ReviewSidebarItemViewModel item, ReviewSidebarItemViewModel other)
        {
            // A missing review item on either side never counts as later. So a new item without
            // one is appended at the end, and existing items without one are passed over during
            // the scan.
            if (item.ReviewItem == null)
            {
                return false;
            }

            if (other.ReviewItem == null)
            {
                return false;
            }

            if (item.PageNumber > other.PageNumber)
            {
                return true;
            }

            if (item.PageNumber < other.PageNumber)
            {
                return false;
            }

            // On the same page, the item with the larger TargetLocation.Top sorts later.
            return item.ReviewItem.TargetLocation.Top > other.ReviewItem.TargetLocation.Top;
        }
        #endregion
    }
}
