/*
 * Holds one engagement row for the engagements list. Each field raises change notifications
 * through SetProperty. Contains tests a search term against the name, client name, creation text,
 * due date text and state, and stops at the first field that matches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IxdeLia.SuralinkIntegration.Extensions;

namespace IxdeLia.SuralinkIntegration.ViewModels
{
    public class EngagementViewModel : ObservableObject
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

        private string clientName;

        public string ClientName
        {
            get => clientName;

            set => SetProperty(ref clientName, value);
        }

        private string state;

        public string State
        {
            get => state;

            set => SetProperty(ref state, value);
        }

        /// <summary>
        /// CreatedOn and DueDate start as empty strings, while the other text fields start as null.
        /// </summary>
        private string createdOn = string.Empty;

        public string CreatedOn
        {
            get => createdOn;

            set => SetProperty(ref createdOn, value);
        }

        private string dueDate = string.Empty;

        public string DueDate
        {
            get => dueDate;

            set => SetProperty(ref dueDate, value);
        }

        /// <summary>
        /// Id is never searched, so a numeric term can match only the date or text fields.
        /// </summary>
        public bool Contains(string searchTerm)
        {
            var containsSearchTerm = Name.ContainsIgnoreCase(searchTerm)
                || ClientName.ContainsIgnoreCase(searchTerm)
                || CreatedOn.ToString().ContainsIgnoreCase(searchTerm)
                || DueDate.ToString().ContainsIgnoreCase(searchTerm) 
                || State.ContainsIgnoreCase(searchTerm);
            return containsSearchTerm;
        }
    }
}
