/*
 * Holds the PY statement pages and scrollbar highlights for one PRIBEVIOVersion and answers
 * queries against them. Initialize must run first. It builds the pages through the factory, sizes
 * the highlights by the page count, and stores the version that FindIndexedLocation later reads.
 * Reference pages are built anew by the factory on every request. Linked references map each
 * context item of a review item to a location in the previous-year document, matched by amount.
 */
using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;
using QualeZo.Extensions;
using QualeZo.Models;
using QualeZo.Indexes;
using ObreLix.Interfaces;

namespace ObreLix.Models.Drawing.Pages.PY
{
    public class PyStatementPageService : StatementPageService<IPyStatementPage>, IPyStatementPageService
    {
        readonly IPyStatementPageFactory pyStatementPageFactory;
        /// <summary>
        /// This stays null until Initialize runs, and GetScrollbarHighlights turns that case into
        /// an empty list.
        /// </summary>
        List<ScrollbarHighlight> scrollbarHighlights;

        public PyStatementPageService(IPyStatementPageFactory _pyStatementPageFactory,
                                      ITickmarkStampService _tickmarkStampService)
            : base(_tickmarkStampService)
        {
            pyStatementPageFactory = _pyStatementPageFactory;
        }

        private Dictionary<int, IPyStatementPage> statementPages;
        protected override Dictionary<int, IPyStatementPage> StatementPages => statementPages;

        public override void Initialize(PRIBEVIOVersion pribevioVersion)
        {
            statementPages = pyStatementPageFactory.CreatePyStatementPages(pribevioVersion);
            scrollbarHighlights = pyStatementPageFactory.CreateScrollbarHighlights(pribevioVersion, statementPages.Count);
            // FindIndexedLocation reads this to reach the previous-year document's amount index.
            PribevioVersion = pribevioVersion;
        }

        public override IEnumerable<ScrollbarHighlight> GetScrollbarHighlights()
        {
            if (scrollbarHighlights == null)
            {
                return new List<ScrollbarHighlight>();
            }
            return scrollbarHighlights;
        }

        public Dictionary<int, IBaseDrawablePage> GetReferencePages(PRIBEVIOVersion version)
        {
            // Nothing is cached here, so each call creates new page objects.
            return pyStatementPageFactory.CreateReferencePages(version);
        }

        public IEnumerable<IndexedLocation> GetLinkedReferences(ReviewItem reviewItem)
        {
            if (reviewItem == null)
                return Enumerable.Empty<IndexedLocation>();

            // Select is lazy, so the lookup runs only when the sequence is enumerated and uses
            // whatever PribevioVersion holds at that time. Each context item yields one entry,
            // which is null when no location matches.
            return reviewItem.ContextItems.Select(FindIndexedLocation);
        }

        public bool TryGetReviewItemsUnderCursor(StatementPoint statementPoint, out IEnumerable<ReviewItem> reviewItems)
        {
            // A page number with no page gives an empty sequence and false, so the out value is
            // always assigned.
            if (StatementPages.TryGetValue(statementPoint.Page, out var pyStatementPage))
            {
                reviewItems = pyStatementPage.GetReviewItemsFromGroupedTickmark(statementPoint);
                return reviewItems.Any();
            }
            else
            {
                reviewItems = Enumerable.Empty<ReviewItem>();
                return false;
            }
        }

        private IndexedLocation FindIndexedLocation(ReviewContextItem contextItem)
        {
            // This needs Initialize to have run and a non-null previous-year document.
            var amountsToIndexedLocations = PribevioVersion.PreviousYearDocument.Indexes.AmountIndex.NoPartialsIndex;

            // An amount matches under either sign: for example, a context amount of 500 finds
            // locations indexed under 500 or under -500.
            if (
                contextItem.Target == null ||
                (!amountsToIndexedLocations.ContainsKey(contextItem.Amount) &&
                 !amountsToIndexedLocations.ContainsKey(-contextItem.Amount))
            )
            {
                return null;
            }

            var indexedLocations = amountsToIndexedLocations.ContainsKey(contextItem.Amount)
                ? amountsToIndexedLocations[contextItem.Amount]
                : amountsToIndexedLocations[-contextItem.Amount];

            // When both signs are present, both lists are joined with the positive-key list first,
            // so locations from either sign can match.
            if (amountsToIndexedLocations.ContainsKey(contextItem.Amount) &&
                amountsToIndexedLocations.ContainsKey(-contextItem.Amount))
            {
                indexedLocations = indexedLocations.Concat(amountsToIndexedLocations[-contextItem.Amount]).ToList();
            }

            // The first location on the same page and file that overlaps the target at the 0.9f
            // threshold is returned, or null if there is none.
            return indexedLocations
                   .FirstOrDefault(indexedLocation =>
                                       indexedLocation.PageNumber == contextItem.PageNumber &&
                                       indexedLocation.Document.FileName == contextItem.FileName &&
                                       indexedLocation.OverlapsSnip(contextItem.Target, 0.9f, false));
        }
    }
}
