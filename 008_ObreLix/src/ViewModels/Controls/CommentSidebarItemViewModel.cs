using System;
using System.Drawing;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Services.Logging;
using QualeZo.Models;
using QualeZo.Utils;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.ViewModels.Controls
{
    /// <summary>
    /// ViewModel of a Comment Sidebar item
    /// </summary>
    public class CommentSidebarItemViewModel : ObservableObject
    {
        #region Members

        private readonly ITickmarkStampService tickmarkStampService;
        private readonly ILogger logger;

        #endregion

        #region Properties

        /// <summary>
        /// It will represent the ReviewItem of Comments
        /// </summary>
        public ReviewItem ReviewItem { get; private set; }

        private string title = string.Empty;

        /// <summary>
        /// This Title is content of the command bar
        /// </summary>
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        private string stampText;

        /// <summary>
        /// This is the stamp text which will display in the command bar
        /// </summary>
        public string StampText
        {
            get => stampText;
            set => SetProperty(ref stampText, value);
        }

        private System.Drawing.Color stampColor;

        /// <summary>
        /// This is the stamp color which will display in the command bar
        /// </summary>
        public System.Drawing.Color StampColor
        {
            get => stampColor;
            set => SetProperty(ref stampColor, value);
        }

        private IRelayCommand itemSelectedCommand;

        /// <summary>
        /// Command to populate details of Comment item
        /// </summary>
        public IRelayCommand ItemSelectedCommand
        {
            get { return itemSelectedCommand ?? (itemSelectedCommand = new RelayCommand(SelectItem)); }
            set { itemSelectedCommand = value; }
        }

        /// <summary>
        /// Event represents a comment item is selected
        /// </summary>
        public Action<CommentSidebarItemViewModel> OnItemSelected;

        /// <summary>
        /// Event represents to perform navigate to page
        /// </summary>
        public Action<CommentSidebarItemViewModel> OnNavigateToPage;

        #endregion

        #region Constructors

        public CommentSidebarItemViewModel(ReviewItem _reviewItem, ITickmarkStampService _tickmarkStampService, ILogger _logger) : base()
        {
            ReviewItem = _reviewItem;
            tickmarkStampService = _tickmarkStampService;
            logger = _logger;

            Refresh();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set data in comments
        /// </summary>
        public void Refresh()
        {
            var stampInfo = tickmarkStampService?.GetStampForTickmark(ReviewItem);
            // Without a stamp service or stamp info, the colour falls back to Color.Empty and the
            // text to null.
            StampColor = stampInfo?.Color ?? Color.Empty;
            StampText = stampInfo?.Text;
            // The amount is only used as the title for items that are not stamped; a stamped item
            // keeps whatever title it already has.
            if (ReviewItem.Status != ReviewStatus.Stamped)
            {
                Title = StringUtils.FormatDecimalForUI(ReviewItem.Amount);
            }
        }

        /// <summary>
        /// Select or navigate to comment item
        /// </summary>
        private void SelectItem()
        {
            try
            {
                // Navigation runs before selection, so page navigation is already under way when
                // selection listeners run. A failure in either is logged and not rethrown.
                OnNavigateToPage?.Invoke(this);
                OnItemSelected?.Invoke(this);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, $"Error occurred during execution of ${nameof(SelectItem)}", ex));
            }
        }

        #endregion
    }
}
