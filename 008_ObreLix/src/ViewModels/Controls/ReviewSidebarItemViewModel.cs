using System;
using System.Drawing;
using System.Linq;
using QualeZo.Models;
using QualeZo.Utils;
using ObreLix.Interfaces;
using ObreLix.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Resources = ObreLix.Properties.Resources;

namespace ObreLix.ViewModels.Controls
{
    /// <summary>
    /// View model for an item of the flyout sidebar.
    /// </summary>
    public class ReviewSidebarItemViewModel : ObservableObject
    {
        #region Read-only

        private readonly ITickmarkStampService tickmarkStampService;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the linked review item.
        /// </summary>
        public ReviewItem ReviewItem { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether it is a suggestion.
        /// </summary>
        public bool IsSuggestion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it is a finding.
        /// </summary>
        public bool IsFinding { get; set; }

        private decimal actualAmount;
        /// <summary>
        /// Gets or sets the actual amount.
        /// </summary>
        public decimal ActualAmount
        {
            get { return actualAmount; }
            set { SetProperty(ref actualAmount, value); }
        }

        private int pageNumber;
        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        public int PageNumber
        {
            get { return pageNumber; }
            set { SetProperty(ref pageNumber, value); }
        }

        private string stampText;
        /// <summary>
        /// Gets or sets the stamp text.
        /// </summary>
        public string StampText
        {
            get { return stampText; }
            set { SetProperty(ref stampText, value); }
        }

        private Color stampColor;
        /// <summary>
        /// Gets or sets the color of the stamp.
        /// </summary>
        public Color StampColor
        {
            get { return stampColor; }
            set { SetProperty(ref stampColor, value); }
        }

        private bool selected;
        /// <summary>
        /// Gets or sets a value indicating whether it is selected.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { SetProperty(ref selected, value); }
        }
        private decimal expectedAmount;

        /// <summary>
        /// Gets or sets the expected amount.
        /// </summary>
        public decimal ExpectedAmount
        {
            get { return expectedAmount; }
            set { SetProperty(ref expectedAmount, value); }
        }

        private decimal deviation;

        /// <summary>
        /// Gets or sets the deviation.
        /// </summary>
        public decimal Deviation
        {
            get { return deviation; }
            set { SetProperty(ref deviation, value); }
        }

        private string description;

        /// <summary>
        /// Gets or sets the description/comment of the review item.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }
        #endregion

        #region Bindable Commands
        public Action<ReviewSidebarItemViewModel> OnItemSelected;

        private IRelayCommand itemSelectedCommand;

        /// <summary>
        /// Gets or sets the item selected command.
        /// </summary>
        public IRelayCommand ItemSelectedCommand
        {
            get
            {
                return itemSelectedCommand ?? (itemSelectedCommand = new RelayCommand(SelectItem));
            }

            set
            {
                itemSelectedCommand = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// ActualAmount and PageNumber are set here and set again, null-guarded, in SetupViewModel.
        /// </summary>
        public ReviewSidebarItemViewModel(ReviewItem _reviewItem, ITickmarkStampService _tickmarkStampService, bool _isSuggestion)
        {
            this.ReviewItem = _reviewItem;
            this.tickmarkStampService = _tickmarkStampService;
            this.ActualAmount = this.ReviewItem.Amount;
            this.PageNumber = this.ReviewItem.PageNumber;
            this.IsSuggestion = _isSuggestion;
            this.IsFinding = !this.IsSuggestion;
            this.SetupViewModel();
        }

        /// <summary>
        /// Updates visibility of tickmark and description if they changed.
        /// </summary>
        public void UpdateVisibility()
        {
            // Only the text and the description are refreshed here; StampColor keeps the value
            // chosen when the item was built.
            var stampInfo = this.tickmarkStampService?.GetStampForTickmark(this.ReviewItem);
            StampText = stampInfo?.Text;
            this.Description = this.GetDescription();
        }

        private void SetupViewModel()
        {
            // The null guards here do not protect the method: later lines read ReviewItem
            // directly, so a null item still throws.
            this.ActualAmount = this.ReviewItem?.Amount ?? 0;
            this.PageNumber = this.ReviewItem?.PageNumber ?? 1;
            var stampInfo = this.tickmarkStampService?.GetStampForTickmark(this.ReviewItem);
            this.StampColor = stampInfo?.Color ?? default;
            this.StampText = stampInfo?.Text;

            this.ExpectedAmount = 0;
            this.Deviation = this.ReviewItem.Deviation;

            if (this.ReviewItem.Type == ReviewType.MathematicalAccuracy)
            {
                // Expected amount is the shown amount minus its deviation, e.g. Amount 1050 and
                // Deviation 50 give 1000. Items that are not MA items keep 0.
                ExpectedAmount = ReviewItem.Amount - Deviation;
            }

            Description = GetDescription();

            // The default comment is rebuilt for findings only, when it is longer than 40
            // characters, to shorten the amount inside it.
            if (!IsSuggestion && Description != null && Description.Length > 40 && ReviewItem.StringIsDefaultComment(Description) && this.ReviewItem.Type == ReviewType.MathematicalAccuracy) // As a user can skip inserting a comment manually
            {

                // The formatted amount is cut to at most its first 5 characters plus "...".
                this.Description = string.Format(Properties.Resources.MA_DefaultComment, string.Concat(StringUtils.FormatDecimalForUI(this.ReviewItem.Amount).Take(5)) + "...", StringUtils.FormatDecimalForUI(this.ReviewItem.Deviation));
            }
        }

        private string GetDescription()
        {
            // A resolved item gets a description only when its status is also Resolved; any other
            // status gives null.
            if (this.ReviewItem.Resolved)
            {
                if (this.ReviewItem.Status != ReviewStatus.Accepted)
                {
                    return null;
                }

                return this.GetResolvedDescription(this.ReviewItem.Type);
            }
            else if (this.ReviewItem.Status == ReviewStatus.Declined || (this.ReviewItem.Deviation != 0 && this.ReviewItem.Status == ReviewStatus.Accepted))
            {
                if (this.ReviewItem is QualeZo.Models.FinancialStatements.ReviewItems.ReviewItemSuggestion rSug)
                {
                    return rSug.GetIncorrectDescription();
                }
                else
                {
                    return this.ReviewItem.Comment;
                }
            }
            else
            {
                // An empty string, not null, means "nothing to show" here. The null returned above
                // is a separate case, and the description check in SetupViewModel skips both.
                return String.Empty;
            }
        }

        private string GetResolvedDescription(ReviewType type)
        {
            if (type == ReviewType.MathematicalAccuracy)
            {
                return Properties.Resources.MA_ResolvedComment;
            }
            else
            {
                return Properties.Resources.IC_ResolvedComment;
            }
        }

        private void SelectItem()
        {
            OnItemSelected?.Invoke(this);
        }
        #endregion
    }
}
