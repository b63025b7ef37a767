using System.Collections.Generic;
using ObreLix.Models;
using QualeZo.Models;

namespace ObreLix.Interfaces
{
    /// <summary>
    /// Represents a service that handles the retrieval and management of resources.
    /// </summary>
    public interface IResourceService
    {
        /// <summary>
        /// Retrieves a list of default TickmarkStamps.
        /// </summary>
        /// <returns>The list of default TickmarkStamps.</returns>
        List<DefaultTickmarkStampCsv> GetDefaultTickmarkStamps();

        /// <summary>
        /// Retrieves a list of custom TickmarkStamps.
        /// </summary>
        /// <returns>The list of custom TickmarkStamps.</returns>
        List<CustomTickmarkStampCsv> GetCustomTickmarkStamps();

        /// <summary>
        /// Saves a custom TickmarkStamp.
        /// </summary>
        /// <param name="stamp">The TickmarkStamp to save.</param>
        void SaveCustomTickmarkStamp(CustomTickmarkStampCsv stamp);

        /// <summary>
        /// Deletes a custom TickmarkStamp.
        /// </summary>
        /// <param name="stamp">The TickmarkStamp to delete.</param>
        void DeleteCustomTickmarkStamp(CustomTickmarkStampCsv stamp);
    }
}
