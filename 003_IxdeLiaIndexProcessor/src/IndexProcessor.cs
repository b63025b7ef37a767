/*
 * Turns a document's pages into an IndexCollection and then runs post-processors over that
 * collection. One entry point takes PDF pages, whose text comes as sentences from PdfUtils. The
 * other takes Azure pages made of word lines. Both offer each line to every index in the
 * collection that passes its minimum length and digit checks, giving each index a copied context
 * that carries the cultures, page, rotation and words. PDF pages get a second pass that joins a
 * lone word with the sentence above it and feeds the result to the date index. Azure pages with
 * tables get their numeric cells indexed again as amounts.
 */
using IxdeLia.Index.Processor.Index;
using IxdeLia.Index.Processor.Interfaces;
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.PostProcessors;
using IxdeLia.Index.Processor.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace IxdeLia.Index.Processor
{
    /// <summary>
    /// An instance keeps only its cultures and post-processor settings between calls, so one
    /// configured processor can index several documents.
    /// </summary>
    public class IndexProcessor
    {
        /// <summary>
        /// Both cultures are passed to every IndexContext and AzureIndexContext the processor
        /// creates.
        /// </summary>
        internal CultureInfo WriteCulture { get; private set; }
        internal CultureInfo UserCulture { get; private set; }

        /// <summary>
        /// Run ahead of the built-in post-processors; empty until WithPostProcessors sets them.
        /// </summary>
        private IEnumerable<IIndexPostProcessor> extraPostProcessorsBefore = new List<IIndexPostProcessor>();
        /// <summary>
        /// Run after the built-in post-processors; empty until WithPostProcessors sets them.
        /// </summary>
        private IEnumerable<IIndexPostProcessor> extraPostProcessorsAfter = new List<IIndexPostProcessor>();
        
        public IndexProcessor(CultureInfo writeCulture, CultureInfo userCulture)
        {
            this.WriteCulture = writeCulture;
            this.UserCulture = userCulture;
        }

        /// <summary>
        /// Once true it stays true: WithPostProcessors combines with |=, so a later call passing
        /// false does not bring the defaults back.
        /// </summary>
        private bool overrideDefaultPostProcessors;

        /// <summary>
        /// Each call replaces the earlier set for that position; it does not add to it. Returns
        /// this so calls can be chained. With override_defaults the built-in processors do not
        /// run, only the ones given here.
        /// </summary>
        public IndexProcessor WithPostProcessors(IEnumerable<IIndexPostProcessor> postProcessors, bool beforeOtherProcessors = false, bool override_defaults = false)
        {
            overrideDefaultPostProcessors |= override_defaults;
            if (beforeOtherProcessors)
            {
                extraPostProcessorsBefore = postProcessors;
            }
            else
            {
                extraPostProcessorsAfter = postProcessors;
            }
            return this;
        }

        public IndexCollection IndexDocument(IDocument document, IEnumerable<IPage> pages)
        {
            IndexCollection indexCollection = this.CreateIndicesForDocument(document, pages);
            RunPostProcessors(indexCollection);
            return indexCollection;
        }

        public IndexCollection IndexDocument(IDocument document, IEnumerable<IAzurePage> azurePages)
        {
            IndexCollection indexCollection = this.CreateIndicesForDocument(document, azurePages);
            RunPostProcessors(indexCollection);
            return indexCollection;
        }

        private void RunPostProcessors(IndexCollection indexCollection)
        {
            // The three defaults are built anew on each run; with the override the list is empty
            // and only the extra processors run.
            IEnumerable<IIndexPostProcessor> postProcessors = overrideDefaultPostProcessors ? new List<IIndexPostProcessor>() : new List<IIndexPostProcessor>
            {
                new CrossIndexOverlapRemovalPostProcessor(),
                new DuplicateRemovalPostProcessor(),
                new AmbiguousDateFilterPostProcessor()
            };
            // Order is fixed: extras before, then defaults, then extras after, and each receives
            // the same collection object.
            foreach (IIndexPostProcessor postProcessor in extraPostProcessorsBefore.Concat(postProcessors).Concat(extraPostProcessorsAfter))
            {
                postProcessor.Process(indexCollection);
            }
        }

        /// <summary>
        /// Returns the most frequent sentence orientation, e.g. 0, 0, 90 gives 0. On a tie the
        /// first matching dictionary entry wins; with no sentences the predicate never runs and the
        /// result is 0.
        /// </summary>
        private double GetMainOrientation(List<Sentence> sentenceInfoForPage)
        {
            Dictionary<double, int> orientations = new Dictionary<double, int>();
            foreach (var sInfo in sentenceInfoForPage.Select(sInfo => sInfo.Orientation))
            {
                if (orientations.ContainsKey(sInfo))
                {
                    orientations[sInfo] += 1;
                }
                else
                {
                    orientations.Add(sInfo, 1);
                }
            }
            return orientations.FirstOrDefault(x => x.Value == orientations.Values.Max()).Key;
        }

        private IndexCollection CreateIndicesForDocument(IDocument document, IEnumerable<IPage> pages)
        {
            IndexCollection documentIndexes = new IndexCollection();
            foreach (var page in pages)
            {
                List<Sentence> sentencesOnPage = PdfUtils.GetSentenceInfoForPage(page);
                // Orientation is computed before the emptiness check below; pages with no
                // sentences add nothing to the collection.
                double mainPageOrientation = GetMainOrientation(sentencesOnPage);
                if (sentencesOnPage != null && sentencesOnPage.Count > 0)
                {
                    IndexContext baseContext = new IndexContext(WriteCulture, UserCulture, page)
                        { Document = document };
                    // Null for each new page, and ProcessSentences gets it by value, so
                    // StringIndex contexts never carry PreviousLocation from one page to the next.
                    IndexContext previousStringIndexCtx = null;
                    ProcessSentences(documentIndexes, sentencesOnPage, baseContext, previousStringIndexCtx, mainPageOrientation);
                    // Runs after every sentence of the page has gone through the indexes and
                    // reuses the same baseContext, overwriting its Characters and SpacesAfter for
                    // each joined sentence.
                    PostProcessSentences(documentIndexes, sentencesOnPage, baseContext, mainPageOrientation);
                }
            }
            return documentIndexes;
        }

        /// <summary>
        /// Pages are handled one by one, all writing into the one IndexCollection created here.
        /// </summary>
        private IndexCollection CreateIndicesForDocument(IDocument document, IEnumerable<IAzurePage> azurePages)
        {
            IndexCollection documentIndexes = new IndexCollection();
            foreach (var page in azurePages)
            {
                CreateIndicesForAzurePage(document, page, documentIndexes);
            }
            return documentIndexes;
        }

        private void CreateIndicesForAzurePage(IDocument document, IAzurePage page, IndexCollection documentIndexes)
        {
            AzureIndexContext baseContext = new AzureIndexContext(WriteCulture, UserCulture)
            {
                Document = document,
                PageNumber = page.PageNumber
            };
            AzureIndexContext previousStringIndexCtx = null;
            // The page angle is rounded to a multiple of 90 degrees; a page without an angle
            // counts as 0.
            int mainOrientation = PdfUtils.RoundToNearest90Degrees(page.Angle.HasValue ? page.Angle.Value : 0d);
            // Each word list returned by MergeVerticallyOverlappingLines is indexed as one
            // sentence.
            foreach (List<IWord> fullLine in IndexUtils.MergeVerticallyOverlappingLines(page.Lines, false))
            {
                string sentence = string.Join(" ", fullLine.Select(word => word.Text));
                string sentenceNoSpaces = string.Join("", fullLine.Select(word => word.Text));
                // Counted once per line and compared with each index's NeedsDigits, e.g. "Total
                // 12,50" has 4 digits.
                int digits = sentenceNoSpaces.Count(c => char.IsDigit(c));
                foreach (BaseIndex index in documentIndexes.Indexes)
                {
                    // An exception from one index is swallowed so the remaining indexes still see
                    // the line.
                    try
                    {
                        if (sentenceNoSpaces.Length >= index.MinLength && digits >= index.NeedsDigits)
                        {
                            int textOrientation = GetOrientationForLine(fullLine);
                            AzureIndexContext ctx = baseContext.Copy();
                            ctx.Words = fullLine;
                            // Lines with fewer than 3 characters in total count as main rotation
                            // whatever their angle: words "1" and "2" sum to 2, so the flag is
                            // true even when they are rotated.
                            ctx.TextIsInMainRotation =
                                fullLine.Sum(w => w.Text.Length) < 3 || textOrientation == mainOrientation;
                            ctx.TextRotation = textOrientation;
                            // Each StringIndex context takes PreviousLocation from the context
                            // last given to a StringIndex on this page, chaining them in line
                            // order.
                            if (index is StringIndex)
                            {
                                if (previousStringIndexCtx != null)
                                {
                                    ctx.PreviousLocation = previousStringIndexCtx.PreviousLocation;
                                }
                                previousStringIndexCtx = ctx;
                            }
                            // The strings are passed by ref, so any change an index makes to them
                            // is what the following indexes of the loop receive.
                            index.IndexSentence(ref sentence, ref sentenceNoSpaces, ctx);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // The table pass runs only for IAzureDIPage pages with at least one table, after all
            // lines of the page have been indexed.
            if (page is IAzureDIPage azureDIPage && azureDIPage.TablesOnPage != null && azureDIPage.TablesOnPage.Any())
            {
                this.ReindexNumbersInTables(azureDIPage, documentIndexes, baseContext, mainOrientation);
            }
        }

        private void ReindexNumbersInTables(IAzureDIPage page, IndexCollection documentIndexes, AzureIndexContext baseContext, int mainOrientation)
        {
            AmountIndex amountIndex = documentIndexes.Indexes.FirstOrDefault(x => x.Name.Equals("amount")) as AmountIndex;
            // Maps each amount value to its locations; this method edits the dictionary and its
            // lists in place.
            Dictionary<decimal, List<IndexedLocation>> indexes = amountIndex.IndexCollection.AmountIndex.NoPartialsIndex;

            foreach (IAzureTable table in page.TablesOnPage)
            {
                foreach (IAzureCell cell in table.Cells)
                {
                    if (!amountIndex.IsNumber(cell.Content))
                    {
                        continue;
                    }

                    AzureIndexContext ctx = baseContext.Copy();
                    List<IWord> fullLine = GetLineContainingCell(page, cell);
                    if (fullLine == null || !fullLine.Any())
                    {
                        continue;
                    }
                    // Only words whose rectangles intersect the cell's first location are kept, so
                    // other cells on the same line are left out of this cell's sentence.
                    List<IWord> fullLineFiltered = fullLine.Where(word => word.Rectangle.IntersectsWith(cell.Location[0])).ToList();

                    int textOrientation = GetOrientationForLine(fullLineFiltered);
                    ctx.Words = fullLineFiltered;
                    ctx.TextIsInMainRotation =
                        fullLineFiltered.Sum(word => word.Text.Length) < 3 || textOrientation == mainOrientation;
                    ctx.TextRotation = textOrientation;

                    // Amounts already recorded on this page that overlap the cell are dropped
                    // before the cell's own words are indexed again.
                    RemoveIndicesThatIntersectAzureDITableCell(cell, indexes, page.PageNumber);

                    string sentence = string.Join(" ", ctx.Words.Select(word => word.Text));
                    string sentenceNoSpaces = string.Join("", ctx.Words.Select(word => word.Text));

                    amountIndex.IndexSentence(ref sentence, ref sentenceNoSpaces, ctx);
                }
            }
            // The removals can leave empty lists; keys whose lists are empty are deleted once all
            // tables are done.
            indexes.Where(k => k.Value.Count == 0).ToList().ForEach(k => indexes.Remove(k.Key));
        }

        /// <summary>
        /// Returns the first line in which some word's text contains the cell content and some word
        /// intersects the cell's first location; the two tests may be met by different words. Null
        /// when no line qualifies.
        /// </summary>
        private List<IWord> GetLineContainingCell(IAzurePage page, IAzureCell cell)
        {
            return page.Lines
                .Where(line => line.Any(word => word.Text.Contains(cell.Content)))
                .FirstOrDefault(line => line.Any(w => w.Rectangle.IntersectsWith(cell.Location[0])));
        }

        /// <summary>
        /// Removes from every amount list the entries on the given page whose rectangle overlaps
        /// the cell, with 0.5 passed as the threshold to RectangleFUtils.RectanglesOverlap. Lists
        /// may be left empty.
        /// </summary>
        private void RemoveIndicesThatIntersectAzureDITableCell(IAzureCell cell, Dictionary<decimal, List<IndexedLocation>> indexes, int pageNumber)
        {
            RectangleF cellRec = new RectangleF(cell.Location[0].Left, cell.Location[0].Top, cell.Location[0].Width, cell.Location[0].Height);

            // ToList snapshots the pairs; only the lists' contents change here.
            foreach (var kvp in indexes.ToList())
            {
                // Positions are collected first and removed in one RemoveAll after the inner
                // foreach, since removing during that loop would invalidate its enumerator.
                List<int> indicesToRemove = new List<int>();
                foreach (IndexedLocation amount in kvp.Value)
                {
                    if (amount.PageNumber == pageNumber)
                    {
                        RectangleF amountRec = new RectangleF(amount.Left, amount.Top, amount.Width, amount.Height);
                        if (RectangleFUtils.RectanglesOverlap(cellRec, amountRec, 0.5))
                        {
                            indicesToRemove.Add(kvp.Value.IndexOf(amount));
                        }
                    }
                }
                kvp.Value.RemoveAll(x => indicesToRemove.Contains(kvp.Value.IndexOf(x)));
            }
        }

        /// <summary>
        /// Each word's angle is rounded to a multiple of 90 and the most common result wins, e.g.
        /// angles 0, 1 and 89 round to 0, 0 and 90, giving 0. An empty line gives 0.
        /// </summary>
        private int GetOrientationForLine(List<IWord> line)
        {
            var orientations = new Dictionary<int, int>();

            foreach (IWord word in line)
            {
                int wordOrientation = PdfUtils.RoundToNearest90Degrees(word.Angle);

                if (orientations.ContainsKey(wordOrientation))
                {
                    orientations[wordOrientation] += 1;
                }
                else
                {
                    orientations.Add(wordOrientation, 1);
                }
            }

            return orientations.FirstOrDefault(x => x.Value == orientations.Values.Max()).Key;
        }

        private void ProcessSentences(IndexCollection documentIndexes, List<Sentence> sentencesOnPage, IndexContext baseContext, IndexContext previousStringIndexCtx, double mainOrientation)
        {
            foreach (Sentence sentenceInfo in sentencesOnPage)
            {
                string sentence = sentenceInfo.SentenceToString();
                string sentenceNoSpaces = sentenceInfo.SentenceToString(false);
                // Set on the shared baseContext before copying, so every copy made for this
                // sentence carries this sentence's characters and splits.
                baseContext.Characters = sentenceInfo.Characters;
                baseContext.SpacesAfter = sentenceInfo.SplitAfterChar;
                int digits = sentenceNoSpaces.Count(c => char.IsDigit(c));
                foreach (BaseIndex index in documentIndexes.Indexes)
                {
                    try
                    {
                        if (sentenceNoSpaces.Length >= index.MinLength && digits >= index.NeedsDigits)
                        {
                            IndexContext ctx = baseContext.Copy();
                            // Exact equality with the page's main orientation; no rounding is
                            // applied.
                            ctx.TextIsInMainRotation = sentenceInfo.Orientation == mainOrientation;
                            ctx.TextRotation = sentenceInfo.Orientation;
                            if (index is StringIndex)
                            {
                                if (previousStringIndexCtx != null)
                                {
                                    ctx.PreviousLocation = previousStringIndexCtx.PreviousLocation;
                                }
                                previousStringIndexCtx = ctx;
                            }
                            index.IndexSentence(ref sentence, ref sentenceNoSpaces, ctx);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void PostProcessSentences(IndexCollection index, List<Sentence> sentencesOnPage, IndexContext baseContext, double mainOrientation)
        {
            FindMultilineDates(index.DateIndex, sentencesOnPage, baseContext, mainOrientation);
        }

        /// <summary>
        /// Looks for amounts that could be years not yet part of a date, finds the sentence holding
        /// each, and offers that sentence joined with the one above to the date index only.
        /// </summary>
        private void FindMultilineDates(DateIndex dateIndex, List<Sentence> sentencesOnPage, IndexContext baseContext, double mainOrientation)
        {
            // A deferred query; it is evaluated inside the ToList below.
            IEnumerable<RectangleF> indexedDatesOnCurrentPage = baseContext.IndexedDates.Values.SelectMany(i => i)
                .Where(i => i.PageNumber == baseContext.PageNumber)
                .Select(i => i.ToRectangleF());

            // Candidates are amounts on this page whose value lies in DateUtils' valid year range
            // and that intersect no date already indexed on the page, ordered top to bottom.
            IEnumerator<DecimalIndexedLocationTuple> decimalIndexedLocationTupleEnumerator = baseContext.IndexedAmounts
                .GetAllDecimalIndexedLocationTuplesForIndex(baseContext.PageNumber)
                .Where(kv => DateUtils.WithinValidYearRange(kv.Decimal))
                .Where(kv => !indexedDatesOnCurrentPage.Any(dateRect =>
                    kv.IndexedLocation.ToRectangleF().IntersectsWith(dateRect)))
                .OrderBy(kv => kv.IndexedLocation.Top)
                .ToList().GetEnumerator();
            // With no candidate there is nothing to join, so the sentence rectangles are not
            // computed.
            if (!decimalIndexedLocationTupleEnumerator.MoveNext())
            {
                return;
            }

            List<Sentence> computedSentences = SentenceUtils.ComputeSentenceRectanglesAndOrder(sentencesOnPage);
            for (int i = 0; i < computedSentences.Count; i++)
            {
                Sentence sentence = computedSentences[i];
                // A sentence matches the current candidate when it overlaps it by more than 0.9
                // vertically and more than 0.2 horizontally.
                if (sentence.Rect.YOverlapMoreThan(decimalIndexedLocationTupleEnumerator.Current.IndexedLocation.ToRectangleF(), 0.9f))
                {
                    if (sentence.Rect.XOverlapMoreThan(decimalIndexedLocationTupleEnumerator.Current.IndexedLocation.ToRectangleF(), 0.2f))
                    {
                        // Only a single-word sentence is joined with the one GetSentenceAbove
                        // returns, and the joined text is indexed only when it has at least 3
                        // words.
                        if (sentence.Words.Count == 1 && computedSentences.GetSentenceAbove(i, out Sentence sentenceAbove))
                        {
                            Sentence joinedSentence = sentenceAbove.JoinSentence(sentence);

                            string joinedOriginalSentence = joinedSentence.SentenceToString();
                            string joinedSentenceNoSpaces = joinedSentence.SentenceToString(false);
                            baseContext.Characters = joinedSentence.Characters;
                            baseContext.SpacesAfter = joinedSentence.SplitAfterChar;

                            if (joinedSentence.Words.Count >= 3)
                            {
                                IndexContext ctx = baseContext.Copy();
                                ctx.TextIsInMainRotation = joinedSentence.Orientation == mainOrientation;
                                // Tells the date index that this text was assembled from two
                                // sentences.
                                ctx.IndexingJoinedSentence = true;
                                dateIndex.IndexSentence(ref joinedOriginalSentence, ref joinedSentenceNoSpaces,
                                    ctx);
                            }
                        }
                        
                        // The scan jumps back to GetIndexOfFirstSentenceAbove's result and the
                        // loop increment resumes after it, so sentences can be checked again
                        // against the next candidate. The enumerator advances only on a match.
                        i = computedSentences.GetIndexOfFirstSentenceAbove(i);
                        if(!decimalIndexedLocationTupleEnumerator.MoveNext())
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs an amount value with the place it was found; FindMultilineDates filters on Decimal and
    /// on the location's rectangle.
    /// </summary>
    public struct DecimalIndexedLocationTuple
    {
        public decimal Decimal { get; }
        public IndexedLocation IndexedLocation { get; }

        public DecimalIndexedLocationTuple(decimal key, IndexedLocation value)
        {
            this.Decimal = key;
            this.IndexedLocation = value;
        }
    }
}
