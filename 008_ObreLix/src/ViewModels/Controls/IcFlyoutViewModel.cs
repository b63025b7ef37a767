using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Properties;
using CommunityToolkit.Mvvm.Input;

namespace ObreLix.ViewModels.Controls
{
    /// <summary>
    /// Flyout for one review item that lists note references and lets the user link or unlink them;
    /// linked references are kept at the top of the list, then ordered by page.
    /// </summary>
    public class IcFlyoutViewModel : FlyoutViewModel
    {
        private RelayCommand<NoteReference> referenceSelectedCommand;
        private RelayCommand<IndexedLocation> referenceHoveredCommand;
        private ICommand addManualReference;
        private ObservableCollection<NoteReference> references = new ObservableCollection<NoteReference>();

        /// <summary>
        /// Gets or sets the list of note references.
        /// </summary>
        public ObservableCollection<NoteReference> References
        {
            get { return references; }
            set
            {
                SetProperty(ref references, value);
            }
        }

        /// <summary>
        /// Gets the reference selected command.
        /// </summary>
        public RelayCommand<NoteReference> ReferenceSelectedCommand
        {
            get
            {
                // The command is created on first read, so a view bound before any setter call
                // still gets a working ReferenceSelected handler.
                return referenceSelectedCommand ?? (referenceSelectedCommand = new RelayCommand<NoteReference>(ReferenceSelected));
            }

            set
            {
                referenceSelectedCommand = value;
            }
        }

        /// <summary>
        /// Gets the reference hovered command.
        /// </summary>
        public RelayCommand<IndexedLocation> ReferenceHoveredCommand
        {
            get
            {
                // Same lazy creation as the selection command; a value set before the first read
                // replaces the default handler.
                return referenceHoveredCommand ?? (referenceHoveredCommand = new RelayCommand<IndexedLocation>(ReferenceHovered));
            }

            set
            {
                SetProperty(ref referenceHoveredCommand, value);
            }
        }

        /// <summary>
        /// Gets the add manual reference command.
        /// </summary>
        public ICommand AddManualReference
        {
            get
            {
                if (addManualReference == null)
                {
                    // The action is read when the command runs, not when it is built, so
                    // ShowAddManualReference may be assigned after the view has bound to the
                    // command.
                    addManualReference = new RelayCommand(() => { ShowAddManualReference?.Invoke(); });
                }

                return addManualReference;
            }
        }

        /// <summary>
        /// Gets or sets the show add manual reference action.
        /// This Action shows a RecordReferenceFlyout.
        /// </summary>
        public Action ShowAddManualReference { get; set; }

        /// <summary>
        /// Gets the on reference hovered action.
        /// Since the calling view is not accessible, scrolling the note viewer is handed over to the view model through this action.
        /// </summary>
        public Action<IndexedLocation> OnReferenceHovered;

        /// <summary>
        /// Gets the Unlink reference action.
        /// This Action should call the Unlink method in <see cref="IndexAdorner"/> but, since the calling view is not accesible, it is handed over to the view model.
        /// </summary>
        public Action<IndexedLocation> UnlinkReference;

        /// <summary>
        ///  Gets the Link reference action.
        ///  This Action should call the Link method in <see cref="IndexAdorner"/> but, since the calling view is not accesible, it is handed over to the view model.
        /// </summary>
        public Action<IndexedLocation> LinkReference;

        /// <summary>
        /// Initializes a new instance of the <see cref="IcFlyoutViewModel"/> class.
        /// </summary>
        /// <param name="_reviewItem">Review item linked to the flyout instance that is being initialized.</param>
        /// <param name="_tickmarkStampService">A ticmarkStampService instance.</param>
        /// <param name="_flyoutPosition">Flyout location parameters.</param>
        /// <param name="_logger">A logger instance.</param>
        /// <param name="isReadonly">If flyout must be rendered in readonly mode. Conventionally when its related review item is an exception.</param>
        /// <param name="hideReferenceList">If flyout must hide the reference lits.</param>
        public IcFlyoutViewModel(ReviewItem _reviewItem, ITickmarkStampService _tickmarkStampService, FlyoutLocation _flyoutPosition, Services.Logging.ILogger _logger, bool isReadonly, bool hideReferenceList = false) : base(_reviewItem, _tickmarkStampService, _flyoutPosition, _logger, isReadonly)
        {
            // Hiding the list also skips the initial sort in the next step, because that step
            // reads IsReferenceListVisible.
            if (hideReferenceList)
            {
                IsReferenceListVisible = false;
            }

            if (IsReferenceListVisible)
            {
                SortReferences();
            }

            // This runs after the base constructor, so SelectedTickmark already reflects the
            // review item.
            SetSelectedTickmarkText();
        }

        private void SetSelectedTickmarkText()
        {
            // Remove tickmark index from stamp text for PRIBEVIO version.
            if (SelectedTickmark != null)
            {
                // Cuts as many trailing characters as the item's index has digits, e.g. text "✓12"
                // with Index 12 becomes "✓". The cast assumes ReviewItem is a SingleTickmark
                // whenever a tickmark is selected, and the text must end with the index or the
                // wrong characters are removed.
                SelectedTickmark.Text = SelectedTickmark.Text.Substring(0, SelectedTickmark.Text.Length - ((SingleTickmark)ReviewItem).Index.ToString().Length);
            }
        }

        /// <summary>
        /// Adds a reference to the references list. This methods sorts the list after the reference is added.
        /// </summary>
        /// <param name="indexValue">Reference to be added to the list.</param>
        /// <param name="reviewItem">Review item linked to the flyout instance that is being initialized.</param>
        /// <param name="isLinked">If reference must be linked once it has been added.</param>
        public void AddReference(IndexValue<decimal> indexValue, ReviewItem reviewItem, bool isLinked)
        {
            // A reference whose location overlaps an existing one at a tolerance of 0.9 counts as
            // a duplicate and is ignored, so repeated calls for the same figure add it once.
            if (!this.References.Any(r => r.Location.OverlapsIndexedLocation(indexValue.IndexedLocation, overlapFraction: 0.9f)))
            {
                // Adding one item can put it out of order, so the list is sorted again right
                // after.
                this.References.Add(new NoteReference(reviewItem, indexValue.Value, indexValue.IndexedLocation, isLinked));
                this.SortReferences();
            }
        }

        /// <summary>
        /// Adds multiple references to the references list. This methods sorts the list after all references are added.
        /// </summary>
        /// <param name="indexes">Reference to be added to the list.</param>
        /// <param name="reviewItem">Review item linked to the flyout instance that is being initialized.</param>
        /// <param name="isLinked">If reference must be linked once it has been added.</param>
        public void AddReferences(System.Collections.Generic.List<IndexedLocation> indexes, ReviewItem reviewItem, bool isLinked)
        {
            foreach (IndexedLocation location in indexes)
            {
                // These entries carry an amount of 0 and, unlike AddReference, are added with no
                // overlap check, so duplicates are possible.
                this.References.Add(new NoteReference(reviewItem, 0, location, isLinked));
            }

            // Sorting once after the loop avoids rebuilding the collection for every added
            // location.
            this.SortReferences();
        }

        private void SortReferences()
        {
            // The sort builds a new collection and assigns it through the property, so bindings
            // get a change notification. Anything that kept the old collection instance will not
            // see later changes.
            References = new ObservableCollection<NoteReference>(
                References.OrderByDescending(r => r.IsLinked).ThenBy(r => r.Location.PageNumber).ToList()
                );
        }

        private void ReferenceHovered(IndexedLocation location)
        {
            OnReferenceHovered?.Invoke(location);
        }

        private void ReferenceSelected(NoteReference noteReference)
        {
            // If Flyout is set to read only return and does nothing.
            if (IsReadOnly)
            {
                return;
            }

            // The adorner callback runs before the flag flips, so it acts on the location in its
            // old state. A missing callback still flips the flag, which can leave the list and the
            // adorner out of step.
            if (noteReference.IsLinked)
            {
                UnlinkReference?.Invoke(noteReference.Location);
                noteReference.IsLinked = false;
            }
            else
            {
                LinkReference?.Invoke(noteReference.Location);
                noteReference.IsLinked = true;
            }

            // Re-sorting moves the toggled reference between the linked block and the unlinked
            // block.
            this.SortReferences();
        }
    }
}
