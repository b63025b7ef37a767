/*
 * Gathers review items from the three review categories of a PRIBEVIOVersion and filters them by
 * the findings setting. It passes them, together with the comment items, to PdfStatementExport,
 * then opens the written file with the shell. SetExportSettings must run before GetItemsToExport,
 * because FilterTickmarks reads the two flags it sets.
 */
using ObreLix.Interfaces;
using ObreLix.Models;
using QualeZo.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ObreLix.Services.Export;

public class ExportService : IExportService
{
    private bool ExportAllTickmarks;

    private bool ExportFindings;
    private readonly PdfStatementExport pdfStatementExport;

    public ExportService(PdfStatementExport _pdfStatementExport)
    {
        this.pdfStatementExport = _pdfStatementExport;
    }

    public void ExportAndOpen(PRIBEVIOVersion version, string path, bool addComments, bool exportFindings)
    {
        SetExportSettings(exportFindings);
        List<ReviewItem> itemsToExport = GetItemsToExport(version);
        var comments = version.CommentsReviewItems.ToList();

        pdfStatementExport.ExportToPdf(version.CurrentYearDocument, itemsToExport, comments, path, addComments);
        // UseShellExecute lets the OS open the PDF with its associated program instead of trying
        // to start the path as an executable.
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }


    private List<ReviewItem> GetItemsToExport(PRIBEVIOVersion pribevioVersion)
    {
        var res = new List<ReviewItem>();
        // Null categories are skipped, so a version with none of the three lists yields an empty
        // list.
        if (pribevioVersion.MathematicalAccuracyReviewItems != null)
        {
            res.AddRange(pribevioVersion.MathematicalAccuracyReviewItems.Where(FilterTickmarks).ToList());
        }

        if (pribevioVersion.InternalConsistencyReviewItems != null)
        {
            res.AddRange(pribevioVersion.InternalConsistencyReviewItems.Where(FilterTickmarks).ToList());
        }

        if (pribevioVersion.PriorYearConsistencyReviewItems != null)
        {
            res.AddRange(pribevioVersion.PriorYearConsistencyReviewItems.Where(FilterTickmarks).ToList());
        }

        return res;
    }

    private void SetExportSettings(bool exportFindings)
    {
        ExportFindings = exportFindings;
        // The two flags are always opposite: exportFindings false lets every item through, true
        // keeps only Declined ones.
        ExportAllTickmarks = !ExportFindings;
    }

    /// <summary>
    /// For example, with exportFindings true a Declined item returns true and an item with any
    /// other status returns false.
    /// </summary>
    private bool FilterTickmarks(ReviewItem reviewItem)
    {
        if (ExportAllTickmarks)
        {
            return true;
        }

        if (ExportFindings)
        {
            if (reviewItem.Status == ReviewStatus.Declined)
            {
                return true;
            }
        }

        return false;
    }
}
