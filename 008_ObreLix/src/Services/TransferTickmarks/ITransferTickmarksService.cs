using ObreLix.Models;

namespace ObreLix.Services.TransferTickmarks
{
    /// <summary>
    /// Contract of <see cref="TransferTickmarksService"/>.
    /// </summary>
    public interface ITransferTickmarksService
    {
        /// <summary>
        /// Takes the same source and target pair as each transfer method.
        /// </summary>
        void Setup(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);

        void TransferCYAppliedTickmarksToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);

        void TransferPYAppliedTickmarksToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);

        void TransferICUpdatedReferencesToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);
    }
}
