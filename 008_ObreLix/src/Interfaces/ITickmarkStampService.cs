using ObreLix.Models;
using System.Collections.Generic;
using QualeZo.Models;

namespace ObreLix.Interfaces;

/// <summary>
/// Interface for working with stamps that can be applied over indexed values in the statement page.
/// </summary>
public interface ITickmarkStampService
{
    /// <summary>
    /// Searches for a stamp by provided review params
    /// </summary>
    /// <param name="type">Review type</param>
    /// <param name="status">Review status</param>
    /// <param name="orientation">Review orientation</param>
    /// <returns>Stamp information</returns>
    TickmarkStampInfo GetStampByReviewParams(
        ReviewType type,
        ReviewStatus status,
        ReviewOrientation orientation = default);
    
    /// <summary>
    /// Returns the stamps by the review type
    /// </summary>
    /// <param name="type"><see cref="ReviewType"/></param>
    /// <returns>List of availabe custom stamps for the specified type</returns>
    List<TickmarkStampInfo> GetCustomStampsByType(ReviewType type);
    
    /// <summary>
    /// Searches for a custom stamp by it's characters and color
    /// if indexed value contains more than one stamp
    /// </summary>
    /// <param name="tickmark"><see cref="ReviewItem"/></param>
    /// <returns>Stamp information</returns>
    TickmarkStampInfo GetCustomStampByTextAndColor(ITickmark tickmark);
    
    /// <summary>
    /// Searches for a default stamp by provided review params
    /// </summary>
    /// <param name="type">Review type</param>
    /// <param name="status">Review status</param>
    /// <param name="text">Stamp characters</param>
    /// <returns>Stamp information</returns>
    TickmarkStampInfo GetDefaultStamp(
        ReviewType type,
        ReviewStatus status,
        string text);

    /// <summary>
    /// Searche for a stamp by the provided tickmark
    /// </summary>
    /// <param name="tickmark">Tickmark</param>
    /// <returns>The final stamp information</returns>
    TickmarkStampInfo GetStampForTickmark(ITickmark tickmark);
    
    /// <summary>
    /// Checks if stamp with provided status and characters exists
    /// </summary>
    /// <param name="status">Comparison status</param>
    /// <param name="characters">Comparison characters</param>
    /// <returns>If stamp exists</returns>
    bool CustomStampExists(ReviewStatus status, string characters);

    /// <summary>
    /// Saves a new custom stamp.
    /// </summary>
    /// <param name="stamp">Stamp info to be saved.</param>
    void SaveNewCustomStamp(TickmarkStampInfo stamp);

    /// <summary>
    /// Deletes a custom stamp.
    /// </summary>
    /// <param name="stamp">Stamp info to be deleted.</param>
    void DeleteCustomStamp(TickmarkStampInfo stamp);

    /// <summary>
    /// Checks if the <see cref="ITickmark"/> is a default stamp.
    /// </summary>
    /// <param name="tickmark">The tick mark to check.</param>
    /// <returns>True if the <see cref="ITickmark"/> is a default stamp.</returns>
    bool IsDefaultTickmark(ITickmark tickmark);

    /// <summary>
    /// Checks if the stamp is a custom stamp.
    /// </summary>
    /// <param name="stamp">Stamp to compare</param>
    /// <returns>True if this is custom stamp</returns>
    bool IsCustomTickmark(TickmarkStampInfo stamp);
    
    /// <summary>
    /// Adds a custom stamp to the list of recently used ones.
    /// </summary>
    /// <param name="stamp">Stamp to add</param>
    void AddRecentlyUsedCustomTickmark(TickmarkStampInfo stamp);

    /// <summary>
    /// Gets the list of recently used custom tickmarks.
    /// </summary>
    /// <returns>List of <see cref="TickmarkStampInfo"/></returns>
    List<TickmarkStampInfo> GetRecentlyUsedCustomTickmarks();
}
