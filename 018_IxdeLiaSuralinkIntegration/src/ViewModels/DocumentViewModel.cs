/*
 * Holds one document row for the documents list. Each property raises change notifications through
 * SetProperty, so bound controls update when a value really changes. IsSelected holds the row's
 * checkbox state, which the list view model reads to decide what to import. Contains tests a
 * search term against the name, request id, creation text and file type, and stops at the first
 * field that matches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IxdeLia.SuralinkIntegration.Extensions;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    public class DocumentViewModel : ObservableObject
    {
        private int id;

        public int Id
        {
            get => id;

            set => SetProperty(ref id, value);
        }

        private string name;

        public string Name
        {
            get => name;

            set => SetProperty(ref name, value);
        }

        private int requestId;

        public int RequestId
        {
            get => requestId;

            set => SetProperty(ref requestId, value);
        }

        private string createdOn;

        public string CreatedOn
        {
            get => createdOn;

            set => SetProperty(ref createdOn, value);
        }

        private string fileType;

        public string FileType
        {
            get => fileType;

            set => SetProperty(ref fileType, value);
        }

        private string fileSize;

        public string FileSize
        {
            get => fileSize;

            set => SetProperty(ref fileSize, value);
        }

        /// <summary>
        /// Set by the row checkbox or by select-all; the list view model recomputes the header
        /// checkbox and import button from these flags.
        /// </summary>
        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;

            set => SetProperty(ref isSelected, value);
        }

        /// <summary>
        /// Id and FileSize are never searched, so typing a size never matches. RequestId is
        /// compared as its decimal text, for example 142 as "142".
        /// </summary>
        public bool Contains(string searchTerm)
        {
            var containsSearchTerm = Name.ContainsIgnoreCase(searchTerm)
                                     || RequestId.ToString().ContainsIgnoreCase(searchTerm)
                                     || CreatedOn.ToString().ContainsIgnoreCase(searchTerm)
                                     || FileType.ContainsIgnoreCase(searchTerm);
            return containsSearchTerm;
        }
    }
}
