using QualeZo.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Drawing;

namespace ObreLix.ViewModels.Controls
{
    /// <summary>
    /// Sidebar Item view model.
    /// </summary>
    public class VersionCompareSidebarItemViewModel : ObservableObject
    {
        /// <summary>
        /// Display model for one tickmark or comment that was not carried over between document
        /// versions; each property raises change notifications through SetProperty.
        /// </summary>
        private int pageNumber;
        private decimal actualAmount;
        private string title;
        private string description;
        private string stampText;
        private Color stampColor;
        private bool selected;
        private string modifiedDescription;
        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        public int PageNumber
        {
            get => pageNumber;
            set => SetProperty(ref pageNumber, value);
        }

        /// <summary>
        /// Gets or sets the actual amount.
        /// </summary>
        public decimal ActualAmount
        {
            get => actualAmount;
            set => SetProperty(ref actualAmount, value);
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
        /// Gets or sets description.
        /// </summary>
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        /// <summary>
        /// Gets or sets the stamptext.
        /// </summary>
        public string StampText
        {
            get => stampText;
            set => SetProperty(ref stampText, value);
        }

        /// <summary>
        /// Gets or sets the stamp color.
        /// </summary>
        public Color StampColor
        {
            get => stampColor;
            set => SetProperty(ref stampColor, value);
        }

        /// <summary>
        /// Gets or sets selected.
        /// </summary>
        public bool Selected
        {
            get => selected;
            set => SetProperty(ref selected, value);
        }


        /// <summary>
        /// Gets or sets the modified description.
        /// </summary>
        public string ModifiedDescription
        { 
            get => modifiedDescription; 
            set => SetProperty(ref modifiedDescription, value);
        }
        /// <summary>
        /// Gets or sets the review item.
        /// </summary>
        public ReviewItem ReviewItem { get; set; }
    }
}
