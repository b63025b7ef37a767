/*
 * Tracks a project's versions: which one is active, the latest and previous ones, and whether the
 * active one needs saving or is read-only. It also adds, removes and switches versions, and
 * creates them from documents.
 */
using ObreLix.Models;
using ObreLix.Models.DataStorage;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObreLix.Interfaces
{
    public interface IVersionService
    {
        bool ActiveVersionNeedsSaving { get; set; }

        /// <summary>
        /// Gets information about whether current version is read only.
        /// </summary>
        bool ActiveVersionIsReadOnly { get; }

        PRIBEVIOVersion GetActiveVersion();

        PRIBEVIOVersion GetLatestVersion();

        IEnumerable<PRIBEVIOVersion> GetAllVersions();

        /// <summary>
        /// Takes a cancellation token, a flag to make the new version active, and a prior-year
        /// document alongside the current one.
        /// </summary>
        Task<PRIBEVIOVersion> TryCreateVersionAsync(IPribevioDocument document,
            CancellationToken cancellationToken,
            bool setActive,
            IPribevioDocument priorYearDocument);

        void AddVersion(PRIBEVIOVersion version, bool setActive, bool transferCYTickmarks = true, bool transferPYTickmarks = true);

        void RemoveVersion(PRIBEVIOVersion version);

        int GetVersionCount();

        void SwitchVersion(PRIBEVIOVersion versionToSwitchTo);

        PRIBEVIOVersion GetPreviousVersion(PRIBEVIOVersion pribevioVersion);

        Task  AddExistingVersions(List<string> versionNames);
    }
}
