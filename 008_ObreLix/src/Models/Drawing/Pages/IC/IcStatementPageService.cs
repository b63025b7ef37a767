namespace ObreLix.Models.Drawing.Pages.IC;

using System.Collections.Generic;
using System.Linq;
using IxdeLia.Index.Processor.Models;
using QualeZo.Indexes;
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Pages.Base;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Views.Controls;

/// <summary>
/// Page Service that handles statement data for Internal Consistency.
/// </summary>
public class IcStatementPageService : StatementPageService<IIcStatementPage>, IIcStatementPageService
{
    /// <summary>
    /// Highest tickmark number handed out so far; new Passed or Failed items get this value plus
    /// one. Zero means no numbered item exists yet.
    /// </summary>
    private int lastAddedItemIndex = 0;

    /// <summary>
    /// Gets the number of Internal Consistency Tickmarks.
    /// </summary>
    public int IcCount => this.PribevioVersion.InternalConsistencyReviewItems.Count(item => item.Status == ReviewStatus.Accepted || item.Status == ReviewStatus.Declined);

    /// <summary>
    /// Gets the last added item's Index.
    /// </summary>
    public int LastAddedItemIndex => this.lastAddedItemIndex;

    /// <summary>
    /// Gets backing StatementPages dictionary.
    /// </summary>
    protected override Dictionary<int, IIcStatementPage> StatementPages => this.statementPages;

    /// <summary>
    /// Gets backing ReferencePages dictionary.
    /// </summary>
    public Dictionary<int, IBaseDrawablePage> ReferencePages => this.referencePages.ToDictionary(kv => kv.Key, kv => kv.Value as IBaseDrawablePage);

    private readonly IIcStatementPageFactory icStatementPageFactory;
    private List<ScrollbarHighlight> scrollbarHighlights;
    private Dictionary<int, IReferencePage> referencePages;
    protected Dictionary<int, IIcStatementPage> statementPages;

    /// <summary>
    /// Initializes a new instance of the <see cref="IcStatementPageService"/> class.
    /// </summary>
    /// <param name="_icStatementPageFactory"><see cref="IIcStatementPageFactory"/>Factory to create Statement Pages and Reference Pages.</param>
    /// <param name="_tickmarkStampService"><see cref="ITickmarkStampService"/>Injected Tickmark Stamp Service.</param>
    public IcStatementPageService(IIcStatementPageFactory _icStatementPageFactory, ITickmarkStampService _tickmarkStampService)
        : base(_tickmarkStampService)
    {
        this.icStatementPageFactory = _icStatementPageFactory;
    }

    /// <inheritdoc />
    public override void Initialize(PRIBEVIOVersion pribevioVersion)
    {
        this.statementPages = this.icStatementPageFactory.CreateIcStatementPages(pribevioVersion);
        this.referencePages = this.icStatementPageFactory.CreateReferencePages(pribevioVersion);
        this.scrollbarHighlights = this.icStatementPageFactory.CreateScrollbarHighlights(pribevioVersion, this.statementPages.Count);
        this.PribevioVersion = pribevioVersion;

        // Seeds numbering from the largest index of the Passed or Failed items, so a new item never
        // repeats a number in use. Falls back to 0 when none exist.
        this.lastAddedItemIndex = this.PribevioVersion.InternalConsistencyReviewItems.Where(item => item.Status == ReviewStatus.Accepted || item.Status == ReviewStatus.Declined).Max(item => (int?)item.Index) ?? 0;
    }

    /// <inheritdoc />
    public override void UpdateReviewItem(ReviewItem reviewItem)
    {
        // An Index of 0 marks an item that has never been numbered. With lastAddedItemIndex at 4,
        // the item gets 5 and the counter becomes 5.
        if (reviewItem.Index == 0)
        {
            reviewItem.Index = ++this.lastAddedItemIndex;
        }

        base.UpdateReviewItem(reviewItem);

        // Context items are redrawn after the base update, so reference tickmarks show the item's
        // current state.
        foreach (var reviewContextItem in reviewItem.ContextItems)
        {
            this.UpdateContextItem(reviewContextItem);
        }
    }

    /// <inheritdoc />
    public override ReviewItem GetReviewItem(StatementPoint statementPoint)
    {
        var item = base.GetReviewItem(statementPoint);
        if (item != null)
        {
            return item;
        }

        // Base found nothing on the statement itself, so this falls back to reference tickmarks
        // (context items) drawn on that page.
        if (!this.StatementPages.TryGetValue(statementPoint.Page, out var page))
        {
            return null;
        }

        var reviewContextItem = page.GetContextItem(statementPoint);
        return reviewContextItem?.ReviewItem != null ? reviewContextItem.ReviewItem : null;
    }

    /// <summary>
    /// Returns the review Item for the given <see cref="StatementPoint"/>.
    /// </summary>
    /// <param name="statementPoint">Statement Point to look for.</param>
    /// <param name="isFromContext">Is the review item from reference.</param>
    /// <returns>Found Review Item or null if not found.</returns>
    public ReviewItem GetReviewItem(StatementPoint statementPoint, out bool isFromContext)
    {
        var item = base.GetReviewItem(statementPoint);
        if (item != null)
        {
            isFromContext = false;
            return item;
        }

        if (!this.StatementPages.TryGetValue(statementPoint.Page, out var page))
        {
            isFromContext = false;
            return null;
        }

        var reviewContextItem = page.GetContextItem(statementPoint);

        if (reviewContextItem?.ReviewItem == null)
        {
            isFromContext = false;
            return null;
        }

        isFromContext = true;
        return reviewContextItem.ReviewItem;
    }

    /// <summary>
    /// Returns the ReviewContextItem by Target.
    /// </summary>
    /// <param name="statementPoint">Statement Point to calculate Target point.</param>
    /// <returns>ReviewContextItem having the same Target point or null if not found.</returns>
    public ReviewContextItem GetReviewContextItemFromTarget(StatementPoint statementPoint)
    {
        return this.StatementPages.TryGetValue(statementPoint.Page, out var page) ? page.GetContextItemFromTarget(statementPoint) : null;
    }

    private void UpdateContextItem(ReviewContextItem reviewContextItem)
    {
        if (this.StatementPages.TryGetValue(reviewContextItem.PageNumber, out var page))
        {
            page.UpdateReferenceTickmark(reviewContextItem);
        }
    }

    /// <inheritdoc />
    protected override void BeforeAddingNewItem(ReviewItem newReviewItem)
    {
        // Numbering runs before the base hook so the item already carries its index when it is
        // added to pages.
        this.UpdateIndex(newReviewItem);
        base.BeforeAddingNewItem(newReviewItem);

        // Omitted items are numbered by neither this nor UpdateIndex and get no reference
        // tickmarks.
        if (newReviewItem.Status == ReviewStatus.Omitted)
        {
            return;
        }

        foreach (var reviewContextItem in newReviewItem.ContextItems)
        {
            // Back-link each context item to its owner so lookups from a reference tickmark
            // resolve to this review item.
            reviewContextItem.ReviewItem = newReviewItem;
            this.AddReferenceToPage(reviewContextItem);
        }
    }

    /// <inheritdoc />
    public override void AddReviewItem(ReviewItem newReviewItem)
    {
        base.AddReviewItem(newReviewItem);

        // This check runs only after the base call has already received the item.
        if (newReviewItem == null)
        {
            throw new System.NullReferenceException(nameof(newReviewItem));
        }

        if (newReviewItem.Status == ReviewStatus.Omitted)
        {
            return;
        }

        // The indexer throws KeyNotFoundException when no reference page exists for the item's
        // page.
        this.referencePages[newReviewItem.PageNumber].AddReviewItem(newReviewItem);
    }

    /// <inheritdoc />
    protected override void AddReviewItem(ReviewItem newReviewItem, IStatementPage statementPage)
    {
        base.AddReviewItem(newReviewItem, statementPage);

        if (newReviewItem.Status == ReviewStatus.Omitted)
        {
            return;
        }

        // The indexer throws before the null check is reached if the page number is absent from
        // the dictionary.
        IReferencePage referencePage = this.referencePages[newReviewItem.PageNumber];

        if (referencePage == null)
        {
            throw new System.NullReferenceException(nameof(referencePage));
        }

        referencePage.AddReviewItem(newReviewItem);
    }

    private void AddReferenceToPage(ReviewContextItem reviewContextItem)
    {
        // Both dictionaries must contain the context item's page, otherwise the indexer throws;
        // the tickmark is drawn on the statement and on the reference view.
        this.statementPages[reviewContextItem.PageNumber].AddReferenceTickmark(reviewContextItem);
        this.referencePages[reviewContextItem.PageNumber].AddReferenceTickmark(reviewContextItem);
    }

    /// <summary>
    /// Adds a link (context item) to the ReviewItem.
    /// </summary>
    /// <param name="reviewItem">ReviewItem to add the reference (context item) to.</param>
    /// <param name="indexedLocation">Indexed location of the highlight to be used as a reference.</param>
    /// <param name="amount">Amount to compare with the found amount in the reference for exact match.</param>
    public void AddReference(ReviewItem reviewItem, IndexedLocation indexedLocation, decimal amount = 0)
    {
        var snip = (ReviewSnip)indexedLocation.ConvertToSnip(typeof(ReviewSnip));
        snip.ReviewType = ReviewType.InternalConsistency;
        snip.Angle = indexedLocation.Angle;
        var contextItem = new ReviewContextItem(
            snip,
            indexedLocation.Text,
            snip.FileName,
            this.PribevioVersion.CurrentYearDocument,
            null)
        { ReviewItem = reviewItem };

        // The context item is attached to the review item first, so the link is kept even when the
        // item is not yet shown on its page.
        reviewItem.AddContextItem(contextItem, true);

        // Draws the reference only if the review item is already on its statement page; otherwise
        // BeforeAddingNewItem draws it when the item is added.
        if (this.statementPages.TryGetValue(reviewItem.PageNumber, out var statementPage) && statementPage.GetReviewItems().Any(ri => ri == reviewItem))
        {
            this.AddReferenceToPage(contextItem);
        }

        // Records this location under the item's amount in the version's reference store.
        this.PribevioVersion.AddReferenceToReviewItem(reviewItem.Amount, indexedLocation);
    }

    /// <inheritdoc />
    public override void RemoveReviewItem(ReviewItem reviewItem)
    {
        // Reference tickmarks are removed before the item itself, while its page numbers are still
        // readable.
        foreach (var reviewContextItem in reviewItem.ContextItems)
        {
            this.RemoveContextItem(reviewContextItem, reviewItem);
        }

        base.RemoveReviewItem(reviewItem);
        this.referencePages.FirstOrDefault(rp => rp.Key == reviewItem.PageNumber).Value?.RemoveReviewItem(reviewItem);

        if (reviewItem.Type == ReviewType.InternalConsistency)
        {
            // Only the top index is given back. Removing item 3 of 1..5 leaves a gap, and the next
            // new item still gets 6.
            if (reviewItem.Index == this.lastAddedItemIndex)
            {
                this.lastAddedItemIndex--;
            }

            // Resets numbering once no Passed or Failed items remain, so the next item starts at
            // 1.
            if (this.IcCount == 0)
            {
                this.lastAddedItemIndex = 0;
            }
        }
    }

    /// <inheritdoc />
    public override bool TryGetSelectedReviewItems(int pageNumber, out IEnumerable<ReviewItem> reviewItems)
    {
        if (base.TryGetSelectedReviewItems(pageNumber, out reviewItems))
        {
            return true;
        }

        if (!this.StatementPages.TryGetValue(pageNumber, out var statementPage))
        {
            reviewItems = Enumerable.Empty<ReviewItem>();
            return false;
        }

        if (!statementPage.HasSelectedItems())
        {
            reviewItems = Enumerable.Empty<ReviewItem>();
            return false;
        }

        reviewItems = statementPage.GetSelectedTickmarksToReviewItem();
        return reviewItems.Any();
    }

    /// <summary>
    /// Removes a link (context item) from the specified <see cref="ReviewItem"/>.
    /// </summary>
    /// <param name="reviewItem"><see cref="ReviewItem"/> to remove the reference from.</param>
    /// <param name="indexedLocation">Indexed location of the highlight to be removed.</param>
    public void RemoveReference(ReviewItem reviewItem, IndexedLocation indexedLocation)
    {
        // The tight 0.001 tolerance matches only the context item whose target sits on this
        // location.
        var oldReferenceContextItem = reviewItem.ContextItems.FirstOrDefault(c => c.Target.OverlapsIndexedLocation(indexedLocation, 0.001f, false));

        if (oldReferenceContextItem != null)
        {
            this.RemoveContextItem(oldReferenceContextItem, reviewItem);
            reviewItem.RemoveContextItem(oldReferenceContextItem);
        }

        // Re-registers the location as an available match unless an unlinked candidate already
        // overlaps it by the looser 0.9 factor.
        if (!this.GetUnlinkedReferences(reviewItem, reviewItem.Amount).Any(r => r.OverlapsIndexedLocation(indexedLocation, 0.9f, false)))
        {
            this.PribevioVersion.AddReferenceToReviewItem(reviewItem.Amount, indexedLocation);
        }
    }

    /// <summary>
    /// Cleans both the reference page of the review item's page and the one of the context item's
    /// page, since a link can span two pages.
    /// </summary>
    private void RemoveContextItem(ReviewContextItem reviewContextItem, ReviewItem reviewItem)
    {
        if (this.StatementPages.TryGetValue(reviewContextItem.PageNumber, out var statementPage))
        {
            statementPage.RemoveReferenceTickmark(reviewContextItem);
        }

        var referencePage = this.referencePages.FirstOrDefault(rp => rp.Key == reviewItem.PageNumber).Value;
        referencePage?.RemoveReferenceTickmark(reviewContextItem);
        referencePage?.RemoveReviewItem(reviewItem);

        if (this.referencePages.TryGetValue(reviewContextItem.PageNumber, out var otherReferencePage))
        {
            otherReferencePage.RemoveReferenceTickmark(reviewContextItem);
            otherReferencePage.RemoveReviewItem(reviewItem);
        }
    }

    /// <summary>
    /// Returns an <see cref="IEnumerable{T}"/> of <see cref="IndexedLocation"/> matching <paramref name="amount"/> (not linked to provided <paramref name="reviewItem"/>).
    /// </summary>
    /// <param name="reviewItem">Review Item to use.</param>
    /// <param name="amount">Amount to use.</param>
    /// <returns><see cref="IEnumerable{T}"/>.</returns>
    public IEnumerable<IndexedLocation> GetUnlinkedReferences(ReviewItem reviewItem, decimal amount)
    {
        var currentYearDocument = this.PribevioVersion.CurrentYearDocument;

        // Find locations (overlapping previous referenced ones) to update in the Amounts Index. Do not necessarily rely on the stored indexed location(s).
        var linkedLocations = this.GetLinkedReferences(reviewItem);
        IEnumerable<IndexedLocation> matchedIndexedLocations = Enumerable.Empty<IndexedLocation>();

        // A zero amount yields no candidates at all.
        if (amount != decimal.Zero)
        {
            if (this.PribevioVersion.InternalConsistencyReviewItemsReferences != null && this.PribevioVersion.InternalConsistencyReviewItemsReferences.TryGetValue(amount, out var icMatchedReferences))
            {
                matchedIndexedLocations = icMatchedReferences;
            }

            // Combines stored IC references with indexed amounts of the same value, then the
            // negated value below, so 1,200 also matches -1,200.
            matchedIndexedLocations = matchedIndexedLocations.Concat(currentYearDocument.Indexes?.AmountIndex?.NoPartialsIndex[amount] ?? new List<IndexedLocation>());

            if (currentYearDocument.Indexes?.AmountIndex?.NoPartialsIndex.ContainsKey(-amount) == true)
            {
                matchedIndexedLocations = matchedIndexedLocations.Concat(currentYearDocument.Indexes.AmountIndex.NoPartialsIndex[-amount]);
            }

            // Drops the item's own target and any location already linked on the same page.
            return matchedIndexedLocations.Where((item) => (reviewItem == null || !reviewItem.Target.OverlapsIndexedLocation(item, 0.001f, false)) && !linkedLocations.Any((linkedItem) => linkedItem.OverlapsIndexedLocation(item, 0.9f, true) && linkedItem.PageNumber == item.PageNumber));
        }

        return Enumerable.Empty<IndexedLocation>();
    }

    /// <summary>
    /// Returns an <see cref="IEnumerable{T}"/> of <see cref="IndexedLocation"/> linked to provided <paramref name="reviewItem"/>.
    /// </summary>
    /// <param name="reviewItem">Review Item to use.</param>
    /// <returns><see cref="IEnumerable{T}"/>.</returns>
    public IEnumerable<IndexedLocation> GetLinkedReferences(ReviewItem reviewItem)
    {
        // Context items whose page has no IC reference page, or no location for the target, are
        // skipped.
        return reviewItem == null
            ? Enumerable.Empty<IndexedLocation>()
            : reviewItem.ContextItems
                .Select(this.FindIndexedLocation)
                .Where(i => i != null);
    }

    /// <summary>
    /// Finds the Indexed Value for the target.
    /// </summary>
    /// <param name="reviewItem">Review Item to find finding for.</param>
    /// <returns><see cref="IndexValue{T}"/> for the target call out or null if a page was not found for the reviewItem.</returns>
    public IndexValue<decimal> GetFindingIndexedLocation(ReviewItem reviewItem)
    {
        if (this.StatementPages.TryGetValue(reviewItem.PageNumber, out var page))
        {
            return page.GetIndexedValue(reviewItem.TargetLocation);
        }

        return null;
    }

    /// <inheritdoc />
    public override IEnumerable<ScrollbarHighlight> GetScrollbarHighlights()
    {
        return this.scrollbarHighlights ?? new List<ScrollbarHighlight>();
    }

    private void UpdateIndex(ReviewItem reviewItem)
    {
        if (reviewItem.Status != ReviewStatus.Accepted && reviewItem.Status != ReviewStatus.Declined)
        {
            return;
        }

        // Same numbering rule as UpdateReviewItem. An already numbered item only raises the
        // counter, so loaded index 9 makes the next new item 10.
        if (reviewItem.Index == 0)
        {
            reviewItem.Index = ++this.lastAddedItemIndex;
            return;
        }

        if (reviewItem.Index > this.lastAddedItemIndex)
        {
            this.lastAddedItemIndex = reviewItem.Index;
        }
    }

    private IndexedLocation FindIndexedLocation(ReviewContextItem contextItem)
    {
        if (this.ReferencePages.TryGetValue(contextItem.PageNumber, out var page) && page is IIcReferencePage icReferencePage)
        {
            return icReferencePage.GetIndexedLocationByTarget(contextItem.Target);
        }

        return null;
    }
}
