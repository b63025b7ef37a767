/*
 * Sorts found form-extraction values into per-document, per-page or line-item stores according to
 * their match frequency, then returns them by document and page.
 * ProcessFoundValuesAndAddToExtraction is the only method that fills the stores. After a
 * once-per-document or once-per-page batch, it rescans every list of that kind. Each extraction is
 * cut down to the one candidate whose anchor layout best matches its saved anchors and whose page
 * is closest to its target. Line items are stored as they arrive and are grouped into rows only
 * when GetPairValueTuplesLineItemsByPage is called. The three dictionaries are instance state
 * shared across calls, and the getters return the stored lists themselves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QualeZo.Utils;
using QualeZo.Models.Extraction.Form;

namespace QualeZo.Models
{
    public class FormExtractionResultSorter {

        /// <summary>
        /// Allowed gap between a candidate's anchor distance and the smallest distance in its
        /// group. The test is strict, so with a minimum of 4 a candidate at 13.9 stays and one at
        /// 14 is dropped.
        /// </summary>
        private const double ANCHOR_SIMILARITY_THRESHOLD = 10;
        
        /// <summary>
        /// Looked up with the lower-cased file name of each found value, so keys must be lower
        /// case. A name that is missing from the map makes the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<string, Document> selectedDocuments;

        private readonly Dictionary<Document, List<FormExtractionPairValueTuple>> pvByDocument =
            new Dictionary<Document, List<FormExtractionPairValueTuple>>();
        
        private readonly Dictionary<Document, Dictionary<int, List<FormExtractionPairValueTuple>>> pvByDocumentAndPage = 
            new Dictionary<Document, Dictionary<int, List<FormExtractionPairValueTuple>>>();
        
        /// <summary>
        /// Line-item tuples per document and page, never reduced to one per extraction; rows are
        /// built from them on read.
        /// </summary>
        private readonly Dictionary<Document, Dictionary<int, List<FormExtractionPairValueTuple>>> pvLineItems = 
            new Dictionary<Document, Dictionary<int, List<FormExtractionPairValueTuple>>>();

        public FormExtractionResultSorter(Dictionary<string, Document> documentMap)
        {
            this.selectedDocuments = documentMap;
        }

        /// <summary>
        /// Returns the stored list itself, so a later once-per-document batch that reduces lists in
        /// place changes what the caller holds. An unknown document gets a new empty list that is
        /// not linked to the store.
        /// </summary>
        public List<FormExtractionPairValueTuple> GetPairValueTuplesOncePerDocument(Document doc)
        {
            if (!pvByDocument.ContainsKey(doc))
            {
                return new List<FormExtractionPairValueTuple>(0);
            }

            return pvByDocument[doc];
        }
        
        public List<FormExtractionPairValueTuple> GetPairValueTuplesOncePerPage(Document doc, int pageNumber)
        {
            if (!pvByDocumentAndPage.ContainsKey(doc))
            {
                return new List<FormExtractionPairValueTuple>(0);
            }
            
            Dictionary<int, List<FormExtractionPairValueTuple>> pageMap = pvByDocumentAndPage[doc];
            if (!pageMap.ContainsKey(pageNumber))
            {
                return new List<FormExtractionPairValueTuple>(0);
            }

            return pageMap[pageNumber];
        }

        /// <summary>
        /// Builds rows greedily in stored order: each tuple is tested against the existing rows in
        /// order and starts a new row if none accepts it.
        /// </summary>
        public List<List<FormExtractionPairValueTuple>> GetPairValueTuplesLineItemsByPage(Document doc, int pageNumber)
        {
            if (!pvLineItems.ContainsKey(doc))
            {
                return new List<List<FormExtractionPairValueTuple>>();
            }
            
            Dictionary<int, List<FormExtractionPairValueTuple>> pageMap = pvLineItems[doc];
            if (pageMap.ContainsKey(pageNumber))
            {

                List<List<FormExtractionPairValueTuple>> pairValuesPerRow = new List<List<FormExtractionPairValueTuple>>();
                foreach (FormExtractionPairValueTuple tuple in pageMap[pageNumber])
                {
                    Boolean isAdded = false;
                    foreach (List<FormExtractionPairValueTuple> locationGroup in pairValuesPerRow)
                    {
                        FormExtractionPairValueTuple groupValue = locationGroup[0];

                        // A tuple joins a row only if three things hold: the row has no tuple of
                        // the same extraction yet, the row's first member has identical anchors,
                        // and that member's first found anchor passes OverlapsSnip with 0.99.
                        // Example: A and B share anchors, and a1 and b1 under one anchor
                        // occurrence form one row. A second A value under that occurrence skips
                        // that row, because A is already in it.
                        if (locationGroup.All(r =>  r.Extraction != tuple.Extraction) 
                            && tuple.Extraction.AnchorsIdentical(groupValue.Extraction)
                            && tuple.ExtractionValue.Anchors[0].OverlapsSnip(groupValue.ExtractionValue.Anchors[0], 0.99))
                        {
                            locationGroup.Add(tuple);
                            isAdded = true;
                            break;
                        }
                    }

                    if (!isAdded)
                    {
                        pairValuesPerRow.Add(new List<FormExtractionPairValueTuple>() {tuple});
                    }                 
                }
                
                return pairValuesPerRow;
            }

            // The document is known but this page has no line items.
            return new List<List<FormExtractionPairValueTuple>>(0);

        }

        /// <summary>
        /// Each value's document is found from its lower-cased file name, and a tuple is stored in
        /// the bucket chosen by frequency. A frequency outside the three cases stores nothing.
        /// </summary>
        public void ProcessFoundValuesAndAddToExtraction(List<FormExtractionValue> foundValues, 
            AnchoredExtraction pair,
            FormExtractionMatchFrequency frequency)
        {
            foreach (FormExtractionValue value in foundValues)
            {
                int pageNumber = value.Value.PageNumber;
                string fileName = value.Value.FileName.ToLowerInvariant();
                Document selectedDoc = selectedDocuments[fileName];
                FormExtractionPairValueTuple tuple = new FormExtractionPairValueTuple()
                {
                    ExtractionValue = value,
                    Extraction = pair
                };
                switch (frequency)
                {
                    case FormExtractionMatchFrequency.ONCE_PER_DOCUMENT:
                        if (!pvByDocument.ContainsKey(selectedDoc))
                        {
                            pvByDocument[selectedDoc] = new List<FormExtractionPairValueTuple>();
                        }
                        pvByDocument[selectedDoc].Add(tuple);
                        break;
                    case FormExtractionMatchFrequency.ONCE_PER_PAGE:
                        if(!pvByDocumentAndPage.ContainsKey(selectedDoc))
                        {
                            pvByDocumentAndPage[selectedDoc] = new Dictionary<int, List<FormExtractionPairValueTuple>>();
                        }

                        Dictionary<int, List<FormExtractionPairValueTuple>> pageMap = pvByDocumentAndPage[selectedDoc];
                        if (!pageMap.ContainsKey(pageNumber))
                        {
                            pageMap[pageNumber] = new List<FormExtractionPairValueTuple>();
                        }
                        pageMap[pageNumber].Add(tuple);
                        break;
                    case FormExtractionMatchFrequency.LINE_ITEM:
                        if(!pvLineItems.ContainsKey(selectedDoc))
                        {
                            pvLineItems[selectedDoc] = new Dictionary<int, List<FormExtractionPairValueTuple>>();
                        }

                        Dictionary<int, List<FormExtractionPairValueTuple>> pageMap2 = pvLineItems[selectedDoc];
                        DictionaryExtensions.UpsertElement(pageMap2,pageNumber, tuple);

                        break;
                }
            }

            // The reduction runs after the whole batch is stored and covers every document and
            // page of that frequency, so values from earlier calls are reduced again together with
            // the new ones. Line items are never reduced here.
            if (frequency == FormExtractionMatchFrequency.ONCE_PER_DOCUMENT)
            {
                CalculateUniqueExtractionValuesByDocument();
            }
            else if (frequency == FormExtractionMatchFrequency.ONCE_PER_PAGE)
            {
                CalculateUniqueExtractionValuesByPage();
            }
        }
        
        private void CalculateUniqueExtractionValuesByDocument()
        {
            foreach (Document doc in pvByDocument.Keys)
            {
                CalculateUniqueExtractionValues(pvByDocument[doc], doc);
            }
        }
        
        private void CalculateUniqueExtractionValuesByPage()
        {
            foreach (Document doc in pvByDocumentAndPage.Keys)
            {
                foreach (int pageNumber in pvByDocumentAndPage[doc].Keys)
                {
                    CalculateUniqueExtractionValues(pvByDocumentAndPage[doc][pageNumber], doc);
                }
            }
        }
        
        /// <summary>
        /// Keeps one value per extraction and replaces the list in place, so callers holding the
        /// list see the result. A group can give null if no candidate has a Target, and that null
        /// is left out of the list.
        /// </summary>
        private void CalculateUniqueExtractionValues(List<FormExtractionPairValueTuple> extractionValues, Document doc)
        {
            List<FormExtractionPairValueTuple> sorted = extractionValues
                .GroupBy(t => t.Extraction)
                .Select(group => GetExtractionValueClosestToTarget(group, doc))
                .Where(t => t != null)
                .ToList();
            
            extractionValues.Clear();
            extractionValues.AddRange(sorted);
        }

        /// <summary>
        /// The group from GroupBy is never empty, so Min always has a value. Example: distances 5,
        /// 9 and 20 on pages 4, 2 and 2, with target page 2. The 20 drops out (15 is not under 10),
        /// and the 9 wins over the 5 on page distance 0 against 2. OrderBy is stable, so ties keep
        /// stored order; the result is null when no candidate has a Target.
        /// </summary>
        private FormExtractionPairValueTuple GetExtractionValueClosestToTarget(IEnumerable<FormExtractionPairValueTuple> potentialExtractions, Document doc)
        {
            List<FormExtractionPairValueTuple> potentialList = potentialExtractions.ToList();
            double minDistance = potentialList.Min(p => GetAnchorDistance(p, doc));
            return potentialList.Where(p => GetDistancesWithinThreshold(doc, p, minDistance) && p.Extraction.Target != null)
                .OrderBy(GetPageDistance)
                .FirstOrDefault();
        }

        private Boolean GetDistancesWithinThreshold(Document doc, FormExtractionPairValueTuple pair, double minDistance)
        {
            return Math.Abs(GetAnchorDistance(pair, doc) - minDistance) < ANCHOR_SIMILARITY_THRESHOLD;
        }

        private static int GetPageDistance(FormExtractionPairValueTuple e)
        {
            if (e.Extraction.Target == null)
            {
                return 0;
            }

            return Math.Abs(e.ExtractionValue.Value.PageNumber - e.Extraction.Target.PageNumber);
        }

        /// <summary>
        /// Measures how far the found anchors sit from the saved ones. The saved anchor rectangles
        /// are merged with Union, and the value's found anchors are mapped through the page
        /// rotation and merged the same way. The distance between the two merged boxes' top-left
        /// corners is the result.
        /// </summary>
        private double GetAnchorDistance(FormExtractionPairValueTuple t, Document doc)
        {
            RectangleF unionAnchors = t.Extraction.Anchors.Select(x => x.SavedRectangle).Union();
            RectangleF unionSnips = t.ExtractionValue.Anchors
                .Select(x => GetOriginalRectangle(x, doc)).Union();
            return unionAnchors.GetTopLeftCornerDistance(unionSnips);
        }

        /// <summary>
        /// Converts the snip to a rectangle and applies the document's rotation function for the
        /// snip's page before it is compared with the saved rectangles.
        /// </summary>
        private RectangleF GetOriginalRectangle(Snip anchor, Document doc)
        {
            RectangleF snipRectangle = anchor.ToRectangleF();
            return doc.GetPageRotation(anchor.PageNumber).RotationFunction(snipRectangle);
        }
    }
    
    
}
