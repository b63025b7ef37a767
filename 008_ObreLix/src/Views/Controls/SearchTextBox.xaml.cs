/*
 * A search box control that serves as its own binding source and runs commands supplied by its
 * host. Pressing Enter or clicking the button passes SearchText to SearchCommand. When a new
 * SearchResults collection is assigned, the list selection is cleared and the popup reopens if
 * there is search text. Hovering a result runs GoToScrollableItem. Losing focus while the popup is
 * closed, or closing the popup, runs Reset. SearchBoxOpen set to false closes the popup and
 * empties the text.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using IxdeLia.Index.Processor.Search;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.Views.Controls
{
	public partial class SearchTextBox : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Defaults to false; when true, collapsing the control empties the text box.
		/// </summary>
		public static readonly DependencyProperty ClearTextOnCollapsedProperty = DependencyProperty.Register("ClearTextOnCollapsed", typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));
		/// <summary>
		/// Plain fields with notifying setters rather than dependency properties; each setter
		/// raises PropertyChanged even when the value is unchanged.
		/// </summary>
		private bool showResults;
		public bool ShowResults 
		{ 
			get => this.showResults;
			set 
			{
				this.showResults = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowResults)));
			}
		}
		private bool isOpen;
		public bool IsOpen
		{
			get => this.isOpen;
			set
			{
				this.isOpen = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOpen)));
			}
		}

		/// <summary>
		/// The text that the button and Enter handlers pass to SearchCommand; cleared when
		/// SearchBoxOpen becomes false.
		/// </summary>
		private string searchText;
		public string SearchText
		{
			get => searchText;
			set
			{
				this.searchText = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchText)));
			}
		}

		/// <summary>
		/// Changes are handled by OnSearchTextBoxFocusedChanged, which clears state on false and
		/// schedules focus.
		/// </summary>
		public static readonly DependencyProperty SearchBoxOpenProperty = DependencyProperty.Register("SearchBoxOpen", typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false, OnSearchTextBoxFocusedChanged));

		public bool ClearTextOnCollapsed
        {
			get { return (bool)GetValue(ClearTextOnCollapsedProperty); }
			set { SetValue(ClearTextOnCollapsedProperty, value); }
		}
		public bool SearchBoxOpen
		{
			get { return (bool)GetValue(SearchBoxOpenProperty); }
			set { SetValue(SearchBoxOpenProperty, value); }
		}
		/// <summary>
		/// On a new value of false, the popup flag and text are cleared first. Then, unless the old
		/// and new values match, a focus request is queued. The request is queued for true and for
		/// false alike.
		/// </summary>
		private static void OnSearchTextBoxFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is not SearchTextBox searchTextBox)
			{
				return;
			}

			if (e.NewValue is not Boolean isSearchTextBoxFocused)
			{
				return;
			}

			if (isSearchTextBoxFocused == false)
			{
				searchTextBox.IsOpen = false;
				searchTextBox.SearchText = string.Empty;
			}

			if (e.OldValue is Boolean wasSearchTextBoxFocused && wasSearchTextBoxFocused == isSearchTextBoxFocused)
			{
				return;
			}

			// Focus is deferred through the dispatcher and preceded by UpdateLayout, because a WPF
			// element that has not yet been laid out or shown cannot take focus.
			Application.Current.Dispatcher
				.BeginInvoke((ThreadStart)(() =>
				{
					if (!searchTextBox.SearchBar.IsFocused)
					{
						searchTextBox.SearchBar.UpdateLayout();
						searchTextBox.SearchBar.Focus();
					}
				}));
		}
		
		public static readonly DependencyProperty ShowMoreProperty = DependencyProperty.Register("ShowMore", typeof(bool), typeof(SearchTextBox), new PropertyMetadata(false));

		public bool ShowMore
		{
			get => (bool)GetValue(ShowMoreProperty);
			set => SetValue(ShowMoreProperty, value);
		}

		#region ResultCount
		/// <summary>
		/// A string, not a number, so the host supplies any formatting; the default is empty.
		/// </summary>
		public static readonly DependencyProperty ResultCountProperty = DependencyProperty.Register("ResultCount", typeof(string), typeof(SearchTextBox), new PropertyMetadata(string.Empty));

		public string ResultCount
        {
			get { return (string)GetValue(ResultCountProperty); }
			set { SetValue(ResultCountProperty, value); }
		}
		#endregion

		#region  SearchResults
		/// <summary>
		/// The callback fires only when a different collection instance is assigned, not when items
		/// are added to the existing one.
		/// </summary>
		public static readonly DependencyProperty SearchResultsProperty =
			DependencyProperty.Register("SearchResults", typeof(ObservableCollection<SearchResult>), typeof(SearchTextBox), new PropertyMetadata(null, OnUnselectItem));

		public ObservableCollection<SearchResult> SearchResults
		{
			get { return (ObservableCollection<SearchResult>)GetValue(SearchResultsProperty); }
			set { SetValue(SearchResultsProperty, value); }
		}

        // Unselect the previous 
        private static void OnUnselectItem(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			if (d is not SearchTextBox searchTextBox)
            {
				return;
            }
			// Background priority runs after rendering and loading work, so the selection is
			// cleared after the list has caught up with the new results. Both the item and the
			// index are reset.
			Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				searchTextBox.ResultsListbox.SelectedItem = null;
				searchTextBox.ResultsListbox.SelectedIndex = -1;
			}), DispatcherPriority.Background);
			// The popup reopens only for non-blank text, so results arriving after the text was
			// cleared stay hidden.
			if (!string.IsNullOrWhiteSpace(searchTextBox.SearchText))
			{
				searchTextBox.IsOpen = true;
			}
		}
		#endregion


		#region SearchCommand
		public static readonly DependencyProperty SearchCommandProperty = DependencyProperty.Register(
			"SearchCommand", typeof(AsyncRelayCommand<string>), typeof(SearchTextBox), new PropertyMetadata(null));
		
		public AsyncRelayCommand<string> SearchCommand
		{
			get { return (AsyncRelayCommand<string>)GetValue(SearchCommandProperty); }
			set { SetValue(SearchCommandProperty, value); }
		}
        #endregion

        #region GoToScrollableItem
        /// <summary>
        /// Run with the hovered result when the pointer enters a list item.
        /// </summary>
        public static readonly DependencyProperty GoToScrollableItemProperty = DependencyProperty.Register(
			"GoToScrollableItem", typeof(RelayCommand<SearchResult>), typeof(SearchTextBox), new PropertyMetadata(null));
		
		public RelayCommand<SearchResult> GoToScrollableItem
		{
			get { return (RelayCommand<SearchResult>)GetValue(GoToScrollableItemProperty); }
			set { SetValue(GoToScrollableItemProperty, value); }
		}
		#endregion
		
		#region Reset
		/// <summary>
		/// Run when the search bar loses focus while the popup is closed, and whenever the popup
		/// closes.
		/// </summary>
		public static readonly DependencyProperty ResetProperty = DependencyProperty.Register(
			"Reset", typeof(RelayCommand), typeof(SearchTextBox), new PropertyMetadata(null));

		public RelayCommand Reset
		{
			get { return (RelayCommand)GetValue(ResetProperty); }
			set { SetValue(ResetProperty, value); }
		}

		/// <summary>
		/// Raised by the ShowResults, IsOpen and SearchText setters.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Show More Command
		public static readonly DependencyProperty ShowMoreCommandProperty = DependencyProperty.Register(
			"ShowMoreCommand", typeof(AsyncRelayCommand), typeof(SearchTextBox), new PropertyMetadata(null));
		public AsyncRelayCommand ShowMoreCommand
        {
			get => (AsyncRelayCommand)GetValue(ShowMoreCommandProperty);
			set => SetValue(ShowMoreCommandProperty, value);
        }

		#endregion
		/// <summary>
		/// The DataContext is set before InitializeComponent, so markup bindings resolve against
		/// the control. Bindings a parent writes on this control's properties also resolve against
		/// it unless they name another source.
		/// </summary>
		public SearchTextBox()
		{
			this.DataContext = this;
			InitializeComponent();
		}

		/// <summary>
		/// Runs as the pointer moves over each item, so the host can scroll to a result before it
		/// is clicked.
		/// </summary>
		private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
		{
			if((sender as ListBoxItem).DataContext is SearchResult searchResult)
			{
				GoToScrollableItem.Execute(searchResult);
			}
		}
		/// <summary>
		/// Execute starts the async search without awaiting it. The popup therefore opens before
		/// results arrive, and OnUnselectItem keeps it open when they do. With blank text, focus is
		/// returned to the search bar instead.
		/// </summary>
		private void ButtonClick(object sender, RoutedEventArgs e)
		{
			SearchCommand.Execute(SearchText);
			if (!string.IsNullOrWhiteSpace(SearchText))
			{
				IsOpen = true;
				return;
			}

			Application.Current.Dispatcher
				.BeginInvoke((ThreadStart)(() =>
				{
					if (!SearchBar.IsFocused)
					{
						SearchBar.UpdateLayout();
						SearchBar.Focus();
					}
				}));
		}

		/// <summary>
		/// Raises IsOpen changes for false and then true around starting the command, so bindings
		/// see the popup close and reopen.
		/// </summary>
		private void MouseDownShowMore(object sender, MouseButtonEventArgs e)
        {
			IsOpen = false;
			ShowMoreCommand.Execute(null);
			IsOpen = true;
		}

		/// <summary>
		/// The popup is closed before searching and reopens when new results are assigned with
		/// non-blank text. An exception thrown synchronously by Execute is ignored, leaving the
		/// popup closed.
		/// </summary>
		private void SearchBar_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.Return)
				{
					IsOpen = false;
					SearchCommand.Execute(SearchText);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Skipped while the popup is open, so moving focus into the results does not reset the
		/// search.
		/// </summary>
		private void SearchBar_LostFocus(object sender, RoutedEventArgs e)
		{
			if (ResultsPopup.IsOpen == false)
			{
				Reset.Execute(null);
			}
		}

		/// <summary>
		/// Writes the text box directly rather than SearchText, and only on a change to Collapsed.
		/// </summary>
		private void SearchTextBox_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			if(this.Visibility == Visibility.Collapsed && ClearTextOnCollapsed)
            {
				SearchBar.Text = string.Empty;
			}
		}

		/// <summary>
		/// Every popup close runs Reset, whatever caused the close.
		/// </summary>
		private void CloseResultsPopup(object sender, EventArgs e)
		{
			Reset.Execute(null);
			return;
		}

	}
}
