/*
 * Links a review item to an indexed location and carries a flag for whether that link is active.
 * Each property raises change notification, so bound views follow edits.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreLix.Models
{
    public class NoteReference : ObservableObject
    {
        private ReviewItem reviewItem;
        private IndexedLocation location;
        private bool isLinked;

        public ReviewItem ReviewItem { get => reviewItem; set => SetProperty(ref reviewItem, value); }
        public IndexedLocation Location { get => location; set => SetProperty(ref location, value); }
        public bool IsLinked { get => isLinked; set => SetProperty(ref isLinked, value); }


        /// <summary>
        /// Assigns through the properties rather than the fields, so SetProperty runs here too. A
        /// freshly built instance has no subscribers yet, so nothing is notified.
        /// </summary>
        public NoteReference(ReviewItem _reviewItem, decimal _value, IndexedLocation _location, bool _isLinked)
        {
            ReviewItem = _reviewItem;
            Location = _location;
            IsLinked = _isLinked;
        }
    }
}
