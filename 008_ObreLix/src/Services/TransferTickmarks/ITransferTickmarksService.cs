using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.FinancialStatements;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Models.Settings;
using QualeZo.Utils;
using ObreLix.Models;
using ObreLix.Services.Logging;
using Microsoft.Extensions.Options;

namespace ObreLix.Services.TransferTickmarks
{
    /// <summary>
    /// Contract of <see cref="TransferTickmarksService"/>.
    /// </summary>
    public interface ITransferTickmarksService
    {
        void Setup(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);

        void TransferCYAppliedTickmarksToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);

        void TransferPYAppliedTickmarksToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);

        void TransferICUpdatedReferencesToNewVersion(PRIBEVIOVersion sourceVersion, PRIBEVIOVersion targetVersion);
    }
}
