using IxdeLia.Domain.Models.DataStorage;
using Microsoft.Office.Interop.Excel;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxdeLia.Storage.Sheets
{
    /// <summary>
    /// Disposable so that the interop worksheet held by the wrapper can be released.
    /// </summary>
    public interface IWorksheetWrapper : IDisposable
    {
        Worksheet Worksheet { get; }

        /// <summary>
        /// Write data to the range.
        /// Make use of a 1-Based Array, because this is much faster when passing it to Excel.
        /// </summary>
        object[,] WriteToRange(string rangeAddress, RangeData rangeData);

        Task WriteToRangeAsync(string rangeAddress, RangeData rangeData);

        /// <summary>
        /// The returned array feeds StorageSheetUserHelper, which reads it with one-based indexes.
        /// </summary>
        object[,] GetDataForWorksheet();

        Task<object[,]> GetDataForWorksheetAsync(CancellationToken cancellationToken);

        IRangeWrapper GetRangeForAddress(string address);

        void ClearContent();
    }
}
