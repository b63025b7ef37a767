/*
 * Declares year detection over a context graph, using per-page date and amount indexes, year
 * detection settings and the document name, and returning the detected years.
 */
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Metrics;
using QualeZo.Models.FinancialStatements.Detectors;
using QualeZo.Models.Settings;
using System;

namespace QualeZo.FinancialStatements.Context.Detectors.Year
{
    public interface IYearDetector
    {
        DetectedYears FindAndSetYears(IContextGraph graph, YearDetectionSettings yearDetectionSettings,
            IndexForPage<DateTime>[] dateIndexByPage, IndexForPage<decimal>[] amountIndexByPage, string documentName);
    }
}
