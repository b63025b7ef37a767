/*
 * One entry in the version sidebar. It wraps a PRIBEVIOVersion, counts its findings with Issue
 * status at construction, and carries display flags that VersionSidebarViewModel sets on
 * selection. Its two commands do nothing themselves: they hand the item to the OnVersionRemoved or
 * OnVersionSelected callback that the sidebar assigns.
 */
using QualeZo.Models;
using ObreLix.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Linq;

namespace ObreLix.ViewModels
{
    public class VersionSidebarItemViewModel : ObservableObject
    {
        private readonly PRIBEVIOVersion pribevioVersion;

        /// <summary>
        /// Set once from the version's review items; later overwritten by the sidebar through
        /// UpdateCurrentVersionFindings.
        /// </summary>
        private int findingsCount = 0;

        private string currentYearDocumentName;

        private string previousYearDocumentName;

        private bool isCurrent = false;

        private bool isLatest = false;

        private bool showDeleteButton = false;

        private System.Windows.Input.ICommand? deleteVersion;

        private System.Windows.Input.ICommand? setActiveVersion;

        public Action<VersionSidebarItemViewModel>? OnVersionSelected {  get; set; }

        public Action<VersionSidebarItemViewModel> OnVersionRemoved { get; set; }

        public PRIBEVIOVersion PribevioVersion => pribevioVersion;

        /// <summary>
        /// The sidebar's sort description names this property as a string, so renaming it silently
        /// breaks the newest-first order.
        /// </summary>
        public DateTime DateCreated => pribevioVersion.CreatedAt;

        public int FindingsCount
        {
            get => findingsCount;
            set => SetProperty(ref findingsCount, value);
        }

        public string CurrentYearDocumentName
        {
            get => currentYearDocumentName;
            set => SetProperty(ref currentYearDocumentName, value);
        }

        public string PreviousYearDocumentName
        {
            get => previousYearDocumentName;
            set => SetProperty(ref previousYearDocumentName, value);
        }

        public bool IsCurrent
        {
            get => isCurrent;
            set => SetProperty(ref isCurrent, value);
        }

        public bool IsLatest
        {
            get => isLatest;
            set => SetProperty(ref isLatest, value);
        }

        public bool ShowDeleteButton
        {
            get => showDeleteButton;
            set => SetProperty(ref showDeleteButton, value);
        }

        /// <summary>
        /// A null callback is skipped, so an item with no owner wired does nothing.
        /// </summary>
        public System.Windows.Input.ICommand DeleteVersion => deleteVersion ??= new RelayCommand(() =>
        {
            OnVersionRemoved?.Invoke(this);
        });

        public System.Windows.Input.ICommand SetActiveVersion => setActiveVersion ??= new RelayCommand(() =>
        {
            OnVersionSelected?.Invoke(this);
        });

        public VersionSidebarItemViewModel(PRIBEVIOVersion _version)
        {
            this.pribevioVersion = _version;
            // Sums the items with Issue status across the three review lists, so 2 + 0 + 1 gives
            // 3. Other statuses are not counted.
            this.FindingsCount = _version.MathematicalAccuracyReviewItems.Count(maFinding => maFinding.Status == ReviewStatus.Issue) +
                                 _version.InternalConsistencyReviewItems.Count(icFinding => icFinding.Status == ReviewStatus.Issue) +
                                 _version.PriorYearConsistencyReviewItems.Count(pyFinding => pyFinding.Status == ReviewStatus.Issue);
            this.CurrentYearDocumentName = pribevioVersion.CurrentYearDocument.DisplayName;
            // Without a previous-year document, PreviousYearDocumentName stays null.
            if(pribevioVersion.PreviousYearDocument != null)
            {
                this.PreviousYearDocumentName = pribevioVersion.PreviousYearDocument.DisplayName;
            }
            // Writes the field directly, so no change is raised; the sidebar clears this flag
            // whenever it selects a version.
            showDeleteButton = true;
        }
    }
}
