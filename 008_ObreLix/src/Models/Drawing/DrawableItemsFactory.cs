/*
 * Converts review suggestions, tickmarks, review items, search results and change records into
 * drawable shapes for statement pages and the scrollbar. Most builders first check their input,
 * requiring a page number of at least 1 and a non-default rectangle, and throw on failure. They
 * then copy the rectangle's corner edges into a shape. Colours come from the injected style
 * provider with a per-shape alpha argument, or from fixed red, green and yellow. Tickmark text and
 * colour come from the injected stamp service. Grouped tickmarks build their boxes by combining
 * the rectangles of their members.
 */
using IxdeLia.Index.Processor.Models;
using IxdeLia.Index.Processor.Search;
using IxdeLia.Wpf.Common.Extensions;
using QualeZo.Indexes;
using QualeZo.Models;
using QualeZo.Models.FinancialStatements.ReviewItems;
using QualeZo.Services;
using QualeZo.Utils;
using ObreLix.Interfaces;
using ObreLix.Models.Drawing.Shapes;
using ObreLix.Resources.Extensions;
using GalmeRo.Drawings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObreLix.Models.Drawing
{
    public class DrawableItemsFactory : IDrawableItemsFactory
    {
        /// <summary>
        /// Alpha values for shape colours. Color.FromArgb reads them on its 0–255 scale, where 255
        /// is opaque; the rest are handed to ToDrawingColor as its argument.
        /// </summary>
        private const int COLOR_ALPHA_10 = 10;
        private const int COLOR_ALPHA_30 = 30;
        private const int COLOR_ALPHA_50 = 50;
        private const int COLOR_ALPHA_63 = 63;
        private const int COLOR_ALPHA_100 = 100;
        private const int COLOR_ALPHA_125 = 125;
        private const int COLOR_ALPHA_255 = 255;
        /// <summary>
        /// Supplies tickmark stamps (text and colour). It is asked by the tickmark itself first,
        /// and by type, status and orientation only when that lookup returns null.
        /// </summary>
        private readonly ITickmarkStampService stampService;
        /// <summary>
        /// Source of themed colours for highlights, underlines, comment icons and selection boxes.
        /// </summary>
        private readonly IStyleProvider styleProvider;

        public DrawableItemsFactory(ITickmarkStampService _stampService, IStyleProvider _styleProvider)
        {
            stampService = _stampService;
            styleProvider = _styleProvider;
        }

        /// <summary>
        /// Fills the suggestion's target rectangle with a colour chosen by its status. A suggestion
        /// that is neither accepted nor declined passes the checks here but then makes
        /// GetSuggestionColorByStatus throw.
        /// </summary>
        public StatementHighlight CreateSuggestionHighlight(ReviewItemSuggestion suggestion)
        {
            if (suggestion == null)
            {
                throw new ArgumentNullException("suggestion");
            }
            if (suggestion.PageNumber < 1)
            {
                throw new ArgumentException("suggestion can not be less than 1", "suggestion");
            }
            RectangleF targetLocation = suggestion.TargetLocation;
            // The default RectangleF, with every field zero, counts as having no location and is
            // rejected rather than drawn as an empty box.
            if (targetLocation == default)
            {
                throw new ArgumentException("TargetLocation can not be default", "suggestion");
            }
            // StatementHighlight takes corners, so Right and Bottom are passed, not Width and
            // Height.
            return new StatementHighlight(GetSuggestionColorByStatus(suggestion.Status), suggestion.PageNumber, targetLocation.Left, targetLocation.Top, targetLocation.Right, targetLocation.Bottom);
        }

        /// <summary>
        /// Only Accepted and Declined map to colours: Accepted uses alpha argument 30 and Declined
        /// 125. Any other status throws ArgumentException.
        /// </summary>
        public Color GetSuggestionColorByStatus(ReviewStatus status)
        {
            switch (status)
            {
                case ReviewStatus.Accepted:
                    return styleProvider.AcceptedColor.ToDrawingColor(COLOR_ALPHA_30);
                case ReviewStatus.Declined:
                    return styleProvider.DeclinedColor.ToDrawingColor(COLOR_ALPHA_125);
                default:
                    throw new ArgumentException($"{status} must be {ReviewStatus.Accepted} or {ReviewStatus.Declined}", "status");
            }
        }

        /// <summary>
        /// Places a marker at the page's fraction of the document. It allows the same two statuses
        /// as suggestions, but Accepted uses alpha argument 10 here instead of 30.
        /// </summary>
        public ScrollbarHighlight CreateScrollbarHighlight(int pageNumber, ReviewStatus status, int totalPages)
        {
            if (pageNumber < 1)
            {
                throw new ArgumentException($"{pageNumber} can not be less than 1", "pageNumber");
            }
            Color color;
            switch (status)
            {
                case ReviewStatus.Accepted:
                    color = styleProvider.AcceptedColor.ToDrawingColor(COLOR_ALPHA_10);
                    break;
                case ReviewStatus.Declined:
                    color = styleProvider.DeclinedColor.ToDrawingColor(COLOR_ALPHA_125);
                    break;
                default:
                    throw new ArgumentException($"{status} must be {ReviewStatus.Accepted} or {ReviewStatus.Declined}", "status");
            }
            // The cast to double keeps the result fractional: page 3 of 12 gives 0.25 and the last
            // page gives 1.0. Page 1 gives 1/totalPages, not 0. totalPages is not validated, and 0
            // yields infinity through floating-point division rather than an exception.
            double y = (double)pageNumber / totalPages;
            return new ScrollbarHighlight(color, y);
        }

        /// <summary>
        /// Marks a change record's page on the scrollbar. The page comes from the change's indexed
        /// location, which must be present and start at page 1 or later.
        /// </summary>
        public ScrollbarHighlight CreateScrollbarHighlight(QualeZo.Services.Change change, int totalPages)
        {
            if (change == null)
            {
                throw new NullReferenceException("change");
            }
            IxdeLia.Index.Processor.Models.IndexedLocation location = change.Location;
            if (location == null)
            {
                throw new NullReferenceException("indexedLocation");
            }
            if (location.PageNumber < 1)
            {
                throw new ArgumentException($"{location.PageNumber} can not be less than 1", "indexedLocation");
            }
            Color color;
            // Only ADDED changes are green; every other change type falls to red. Both use a fixed
            // alpha of 100 rather than a style colour.
            if (change.Type != ChangeType.ADDED)
            {
                color = Color.FromArgb(COLOR_ALPHA_100, Color.Red.R, Color.Red.G, Color.Red.B);
            }
            else
            {
                color = Color.FromArgb(COLOR_ALPHA_100, Color.Green.R, Color.Green.G, Color.Green.B);
            }
            // Follows the same page-fraction rule as the status overload, so page 5 of 10 gives
            // 0.5.
            double y = (double)location.PageNumber / totalPages;
            return new ScrollbarHighlight(color, y);
        }

        /// <summary>
        /// Context items share one style-provider colour at alpha argument 63, whatever their
        /// status.
        /// </summary>
        public StatementHighlight CreateContextItemHighlight(ReviewContextItem contextItem)
        {
            if (contextItem == null)
            {
                throw new ArgumentNullException("contextItem");
            }
            if (contextItem.PageNumber < 1)
            {
                throw new ArgumentException("contextItem can not be less than 1", "contextItem");
            }
            RectangleF targetLocation = contextItem.TargetLocation;
            if (targetLocation == default)
            {
                throw new ArgumentException("TargetLocation can not be default", "contextItem");
            }
            return new StatementHighlight(styleProvider.ContextHighlightColor.ToDrawingColor(COLOR_ALPHA_63), contextItem.PageNumber, targetLocation.Left, targetLocation.Top, targetLocation.Right, targetLocation.Bottom);
        }

        /// <summary>
        /// Matches the item overload but takes the page and rectangle directly, with the same
        /// checks and colour.
        /// </summary>
        public StatementHighlight CreateContextItemHighlight(int pageNumber, RectangleF targetCoordinates)
        {
            if (pageNumber < 1)
            {
                throw new ArgumentException("pageNumber can not be less than 1", "pageNumber");
            }
            if (targetCoordinates == default)
            {
                throw new ArgumentException("targetCoordinates can not be default", "targetCoordinates");
            }
            return new StatementHighlight(styleProvider.ContextHighlightColor.ToDrawingColor(COLOR_ALPHA_63), pageNumber, targetCoordinates.Left, targetCoordinates.Top, targetCoordinates.Right, targetCoordinates.Bottom);
        }

        /// <summary>
        /// Builds a tickmark whose target is a dotted box around the marked text. When neither
        /// stamp lookup finds a stamp, it still returns a tickmark, with empty text and
        /// Color.Empty.
        /// </summary>
        public StatementTickmark CreateStatementTickmark(SingleTickmark singleTickmark)
        {
            if (singleTickmark == null)
            {
                throw new ArgumentNullException("singleTickmark");
            }
            if (singleTickmark.PageNumber < 1)
            {
                throw new ArgumentException("PageNumber can not be less than 1", "singleTickmark");
            }
            RectangleF targetLocation = singleTickmark.TargetLocation;
            if (targetLocation == default)
            {
                throw new ArgumentException("TargetLocation can not be default", "singleTickmark");
            }
            // The lookup by the tickmark comes first; the fallback by type, status and orientation
            // runs only on a null result.
            TickmarkStampInfo tickmarkStampInfo = stampService.GetStampForTickmark(singleTickmark);
            if (tickmarkStampInfo == null)
            {
                tickmarkStampInfo = stampService.GetStampByReviewParams(singleTickmark.Type, singleTickmark.Status, singleTickmark.Orientation);
            }
            ObreLix.Models.Drawing.Shapes.StatementBox target = new ObreLix.Models.Drawing.Shapes.StatementBox(singleTickmark.PageNumber, targetLocation.Left, targetLocation.Top, targetLocation.Right, targetLocation.Bottom, BorderStyle.Dotted);
            // Both branches read the rotation from singleTickmark.Target.Angle, so Target must be
            // set even when no stamp is found.
            ObreLix.Models.Drawing.Shapes.StatementTickmark statementTickmark = ((tickmarkStampInfo == null) ? new ObreLix.Models.Drawing.Shapes.StatementTickmark(target, string.Empty, Color.Empty, DrawableExtensions.TickmarkFont, singleTickmark.Target.Angle) : new ObreLix.Models.Drawing.Shapes.StatementTickmark(target, tickmarkStampInfo.Text, tickmarkStampInfo.Color, DrawableExtensions.TickmarkFont, singleTickmark.Target.Angle));
            // A non-default tickmark location becomes the Position box with an Outline border.
            // Otherwise Position is left as the constructor set it.
            if (singleTickmark.TickmarkLocation != default(RectangleF))
            {
                statementTickmark.Position = new ObreLix.Models.Drawing.Shapes.StatementBox(singleTickmark.PageNumber, singleTickmark.TickmarkLocation, BorderStyle.Outline);
            }
            return statementTickmark;
        }

        /// <summary>
        /// Unwraps the indexed value and delegates, so every location check runs in
        /// CreateStatementUnderlineForIndexedLocation.
        /// </summary>
        public StatementUnderline CreateStatementUnderline(IndexValue<decimal> indexedValue)
        {
            if (indexedValue == null)
            {
                throw new ArgumentNullException("indexedValue");
            }
            return CreateStatementUnderlineForIndexedLocation(indexedValue.IndexedLocation);
        }

        public StatementUnderline CreateStatementUnderlineForIndexedLocation(IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation)
        {
            if (indexedLocation == null)
            {
                throw new ArgumentNullException("indexedLocation");
            }
            if (indexedLocation.PageNumber < 1)
            {
                throw new ArgumentException("indexedLocation can not be less than 1", "indexedLocation");
            }
            // The location is converted to a rectangle only to test for the all-zero default. The
            // underline is built from the location's own Left, Top, Right, Bottom and Angle.
            if (indexedLocation.ToRectangleF() == default(RectangleF))
            {
                throw new ArgumentException("indexedLocation can not be default rectangle", "indexedLocation");
            }
            // Uses Grey70 with alpha argument 255, the same colour as the comment-icon tickmark.
            return new StatementUnderline(styleProvider.Grey70.ToDrawingColor(COLOR_ALPHA_255), indexedLocation.PageNumber, indexedLocation.Left, indexedLocation.Top, indexedLocation.Right, indexedLocation.Bottom, indexedLocation.Angle);
        }

        /// <summary>
        /// Builds a comment-icon tickmark for a review item, choosing the target box in priority
        /// order. For an original suggestion it uses TargetLocation, which is required. Otherwise
        /// it tries TickmarkLocation, then TargetLocation, then the snip's X1, Y1, X2, Y2 corners,
        /// and throws if none is available.
        /// </summary>
        public StatementTickmark CreateStatementTickmarkComment(ReviewItem reviewItem)
        {
            if (reviewItem == null)
            {
                throw new ArgumentNullException("reviewItem");
            }
            if (reviewItem.PageNumber < 1)
            {
                throw new ArgumentException("reviewItem can not be less than 1", "reviewItem");
            }
            ObreLix.Models.Drawing.Shapes.StatementBox target;
            // Original suggestions never fall back: a default TargetLocation throws here even when
            // TickmarkLocation or the snip is set.
            if (reviewItem.OriginalSuggestion)
            {
                RectangleF targetLocation = reviewItem.TargetLocation;
                if (targetLocation == default(RectangleF))
                {
                    throw new ArgumentException("TargetLocation can not be default", "reviewItem");
                }
                target = new ObreLix.Models.Drawing.Shapes.StatementBox(reviewItem.PageNumber, targetLocation.Left, targetLocation.Top, targetLocation.Right, targetLocation.Bottom, BorderStyle.Dotted);
            }
            else if (reviewItem.TickmarkLocation != default(RectangleF))
            {
                target = new ObreLix.Models.Drawing.Shapes.StatementBox(reviewItem.PageNumber, reviewItem.TickmarkLocation, BorderStyle.Dotted);
            }
            else if (reviewItem.TargetLocation != default(RectangleF))
            {
                target = new ObreLix.Models.Drawing.Shapes.StatementBox(reviewItem.PageNumber, reviewItem.TargetLocation, BorderStyle.Dotted);
            }
            else
            {
                // The last resort is the snip's corners; a null snip throws with the same message
                // as a default target location.
                ReviewSnip snip = reviewItem.Target;
                if (snip == null)
                {
                    throw new ArgumentException("TargetLocation can not be default", "reviewItem");
                }
                target = new ObreLix.Models.Drawing.Shapes.StatementBox(reviewItem.PageNumber, snip.X1, snip.Y1, snip.X2, snip.Y2, BorderStyle.Dotted);
            }
            // With no snip, the comment tickmark is drawn unrotated.
            ObreLix.Models.Drawing.Shapes.StatementTickmark statementTickmark = new ObreLix.Models.Drawing.Shapes.StatementTickmark(target, Properties.Resources.Comment_Icon, styleProvider.Grey70.ToDrawingColor(COLOR_ALPHA_255), DrawableExtensions.TickmarkFont, reviewItem.Target?.Angle ?? 0);
            // The position box reuses TickmarkLocation with a Dotted border, whereas
            // CreateStatementTickmark uses Outline. A non-original item with a tickmark location
            // therefore gets the same rectangle for both target and position.
            if (reviewItem.TickmarkLocation != default(RectangleF))
            {
                statementTickmark.Position = new ObreLix.Models.Drawing.Shapes.StatementBox(reviewItem.PageNumber, reviewItem.TickmarkLocation, BorderStyle.Dotted);
            }
            return statementTickmark;
        }

        /// <summary>
        /// A group needs at least two items, all on pageNumber. The stamp and colour come from the
        /// first item only, falling back to its type, status and orientation; with no stamp at
        /// all, empty text and no colour are used.
        /// </summary>
        public StatementGroupedTickmark CreateStatementGroupTickmark(List<ReviewItem> reviewItems, List<ReviewItem> selectedReviewItems, int pageNumber)
        {
            if (reviewItems == null)
            {
                throw new NullReferenceException("reviewItems");
            }
            if (reviewItems.Count < 2)
            {
                throw new ArgumentException("StatementGroupedTickmark can be created only based on 2 or more ReviewItem");
            }
            if (pageNumber < 1)
            {
                throw new ArgumentException("pageNumber can not be less than 1", "pageNumber");
            }
            // Every item must match pageNumber; a single item on another page rejects the whole
            // group.
            if (reviewItems.Any((ReviewItem ri) => ri.PageNumber != pageNumber))
            {
                throw new ArgumentException("reviewItems must be on the same page", "reviewItems");
            }
            TickmarkStampInfo tickmarkStampInfo = stampService.GetStampForTickmark(reviewItems.FirstOrDefault());
            if (tickmarkStampInfo == null)
            {
                tickmarkStampInfo = stampService.GetStampByReviewParams(reviewItems[0].Type, reviewItems[0].Status, reviewItems[0].Orientation);
            }
            ObreLix.Models.Drawing.Shapes.StatementBox position = null;
            // Position is built only when every item has a tickmark location. If any item lacks
            // one, Position stays null and StatementGroupedTickmark.Move will throw later.
            if (reviewItems.All((ReviewItem ri) => ri.TickmarkLocation != default(RectangleF)))
            {
                RectangleF positionRectangle = CalculateGroupPositionRectangle(reviewItems);
                position = new ObreLix.Models.Drawing.Shapes.StatementBox(pageNumber, positionRectangle, BorderStyle.Outline);
            }
            // The dotted target box is RectangleFUtils.Union over every member's TargetLocation.
            // The text height is the tallest member's target height.
            RectangleF targetRectangle = CalculateGroupTargetRectangle(reviewItems);
            float textHeight = reviewItems.Max((ReviewItem ri) => ri.TargetLocation.Height);
            ObreLix.Models.Drawing.Shapes.StatementGroupedTickmark statementGroupedTickmark = new ObreLix.Models.Drawing.Shapes.StatementGroupedTickmark(new ObreLix.Models.Drawing.Shapes.StatementBox(pageNumber, targetRectangle, BorderStyle.Dotted), position, tickmarkStampInfo?.Color ?? Color.Empty, DrawableExtensions.TickmarkFont, tickmarkStampInfo?.Text ?? string.Empty, textHeight);
            // The group is marked selected when at least one member is in selectedReviewItems.
            // List.Contains matches by Equals, and selectedReviewItems must be non-null by this
            // point.
            if (reviewItems.Any((ReviewItem ri) => selectedReviewItems.Contains(ri)))
            {
                statementGroupedTickmark.IsSelected = true;
            }
            return statementGroupedTickmark;
        }

        /// <summary>
        /// Search hits use a fixed yellow at alpha 100 over the result's LocationRectangle, not a
        /// style-provider colour.
        /// </summary>
        public StatementHighlight CreateSearchHighlight(SearchResult searchResult)
        {
            if (searchResult == null)
            {
                throw new ArgumentNullException("searchResult");
            }
            if (searchResult.PageNumber < 1)
            {
                throw new ArgumentException("searchResult can not be less than 1", "searchResult");
            }
            RectangleF locationRectangle = searchResult.LocationRectangle;
            if (locationRectangle == default(RectangleF))
            {
                throw new ArgumentException("LocationRectangle can not be default", "searchResult");
            }
            return new StatementHighlight(Color.FromArgb(COLOR_ALPHA_100, Color.Yellow.R, Color.Yellow.G, Color.Yellow.B), searchResult.PageNumber, locationRectangle.Left, locationRectangle.Top, locationRectangle.Right, locationRectangle.Bottom);
        }

        /// <summary>
        /// Passes the change's location and type on, so all checks run in the overload below.
        /// </summary>
        public StatementHighlight CreateTextHighlight(QualeZo.Services.Change change)
        {
            return CreateTextHighlight(change.Location, change.Type);
        }

        public StatementHighlight CreateTextHighlight(IxdeLia.Index.Processor.Models.IndexedLocation indexedLocation, ChangeType changeType)
        {
            if (indexedLocation == null)
            {
                throw new ArgumentException("indexedLocation");
            }
            if (indexedLocation.PageNumber < 1)
            {
                throw new ArgumentException("PageNumber can not be less than 1", "indexedLocation");
            }
            RectangleF rectangleF = indexedLocation.ToRectangleF();
            if (rectangleF == default(RectangleF))
            {
                throw new ArgumentException("indexedLocation can not be default", "indexedLocation");
            }
            // Uses the same colour rule as the change scrollbar marker: green at alpha 100 only
            // for ADDED, and red for every other type.
            Color color = (changeType != ChangeType.ADDED) ? Color.FromArgb(COLOR_ALPHA_100, Color.Red.R, Color.Red.G, Color.Red.B) : Color.FromArgb(COLOR_ALPHA_100, Color.Green.R, Color.Green.G, Color.Green.B);
            return new StatementHighlight(color, indexedLocation.PageNumber, rectangleF.Left, rectangleF.Top, rectangleF.Right, rectangleF.Bottom);
        }

        /// <summary>
        /// Takes the rectangle before the page, the reverse of CreateContextItemHighlight's order.
        /// The colour is AcceptedColor with alpha argument 100.
        /// </summary>
        public StatementHighlight CreateReferenceHighlight(RectangleF target, int pageNumber)
        {
            if (pageNumber < 1)
            {
                throw new ArgumentException("target can not be less than 1", "target");
            }
            if (target == default)
            {
                throw new ArgumentException("target can not be default", "target");
            }
            return new StatementHighlight(styleProvider.AcceptedColor.ToDrawingColor(COLOR_ALPHA_100), pageNumber, target.Left, target.Top, target.Right, target.Bottom);
        }

        /// <summary>
        /// Uses the context-item colour, but with alpha argument 50 instead of 63.
        /// </summary>
        public StatementHighlight CreateCalculationHighlight(RectangleF target, int pageNumber)
        {
            if (pageNumber < 1)
            {
                throw new ArgumentException("target can not be less than 1", "target");
            }
            if (target == default)
            {
                throw new ArgumentException("target can not be default", "target");
            }
            return new StatementHighlight(styleProvider.ContextHighlightColor.ToDrawingColor(COLOR_ALPHA_50), pageNumber, target.Left, target.Top, target.Right, target.Bottom);
        }

        /// <summary>
        /// Does no validation, so any page and rectangle, default ones included, pass straight
        /// through. The two modes differ only in which pen and fill colours the style provider
        /// supplies, and no alpha is applied to them here.
        /// </summary>
        public StatementSelectionBox CreateStatementSelectionBox(int pageNumber, RectangleF target, bool calculationMode)
        {
            Color penColor;
            Color fillColor;
            if (calculationMode)
            {
                penColor = styleProvider.CalculationSelectionPenColor;
                fillColor = styleProvider.CalculationSelectionFillColor;
            }
            else
            {
                penColor = styleProvider.SelectionPenColor;
                fillColor = styleProvider.SelectionFillColor;
            }
            return new StatementSelectionBox(pageNumber, target.Left, target.Top, target.Right, target.Bottom, penColor, fillColor);
        }

        /// <summary>
        /// Builds the group's position box from the members' TickmarkLocation rectangles. It starts
        /// at the leftmost left edge and the highest top edge. Its width is the widest member
        /// capped at the horizontal span, and its height is the members' heights summed, capped at
        /// the vertical span. For boxes (10,100,20,12) and (15,130,20,12): left 10, right 35, top
        /// 100, bottom 142; width is min(25,20)=20 and height min(42,24)=24, giving (10,100,20,24).
        /// </summary>
        private static RectangleF CalculateGroupPositionRectangle(List<ReviewItem> reviewItems)
        {
            // OrderBy followed by First yields the smallest Left. First cannot run on an empty
            // list here because the only caller requires at least two items.
            float left = reviewItems.Select((ReviewItem item) => item.TickmarkLocation).OrderBy((RectangleF loc) => loc.Left).First()
                .Left;
            float right = reviewItems.Select((ReviewItem item) => item.TickmarkLocation).OrderByDescending((RectangleF loc) => loc.Right).First()
                .Right;
            float top = reviewItems.Min((ReviewItem item) => item.TickmarkLocation.Top);
            float bottom = reviewItems.Max((ReviewItem item) => item.TickmarkLocation.Bottom);
            float spanWidth = right - left;
            float width = reviewItems.Max((ReviewItem item) => item.TickmarkLocation.Width);
            width = Math.Min(spanWidth, width);
            float spanHeight = bottom - top;
            float height = reviewItems.Sum((ReviewItem item) => item.TickmarkLocation.Height);
            height = Math.Min(spanHeight, height);
            return new RectangleF(left, top, width, height);
        }

        private static RectangleF CalculateGroupTargetRectangle(List<ReviewItem> reviewItems)
        {
            return RectangleFUtils.Union(reviewItems.Select((ReviewItem ri) => ri.TargetLocation));
        }
    }
}
