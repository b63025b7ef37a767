/*
 * Geometry helpers for indexed locations. They turn a location into a top-left rectangle or a
 * snip, test overlap against snips and other locations (same file and page unless coordinatesOnly
 * is set), map between rotated page coordinates and snip coordinates, tell date location kinds
 * apart, and find rectangle centers.
 */
using System;
using System.Drawing;
using IxdeLia.Index.Processor.Models;
using QualeZo.Models;
using QualeZo.Models.Documents;
using QualeZo.Utils;

namespace QualeZo.Indexes
{
    public static class IndexedLocationExtensions
    {
        public static RectangleF ToRectangleF(this IndexedLocation indexedLocation)
        {
            // Uses Left and Top as the origin, with Width and Height as the size.
            return new RectangleF(indexedLocation.Left, indexedLocation.Top, indexedLocation.Width, indexedLocation.Height);
        }

        public static bool OverlapsSnip(this IndexedLocation indexedLocation, Snip snip, double overlapFraction, bool coordinatesOnly = false)
        {
            // A null snip never overlaps. The document's page rotation function maps the snip
            // rectangle into the location's frame before comparison; ToSnipCoordinates applies the
            // inverse in the other direction.
            if (snip != null && (coordinatesOnly || (!(indexedLocation.Document.FileName != snip.FileName) && indexedLocation.PageNumber == snip.PageNumber)))
            {
                return indexedLocation.ToRectangleF().RectanglesOverlap((indexedLocation.Document as IDocument).GetPageRotation(indexedLocation.PageNumber).RotationFunction(snip.ToRectangleF()), overlapFraction);
            }
            return false;
        }

        public static bool OverlapsIndexedLocation(this IndexedLocation indexedLocation, IndexedLocation other, double overlapFraction, bool coordinatesOnly = false)
        {
            // Documents are compared by reference here, not by file name, and no rotation is
            // applied because both locations share the same frame.
            if (other != null && (coordinatesOnly || (!(indexedLocation.Document != other.Document) && indexedLocation.PageNumber == other.PageNumber)))
            {
                return indexedLocation.ToRectangleF().RectanglesOverlap(other.ToRectangleF(), overlapFraction);
            }
            return false;
        }

        public static object ConvertToSnip(this IndexedLocation indexedLocation, Type type)
        {

            // Returns the result as object, typed by the given type; text, index type and top edge
            // are copied onto it.
            Snip snip = Snip.FromTopLeftRectangle(type, indexedLocation.Document as IDocument, indexedLocation.PageNumber, indexedLocation.ToRectangleF());
            snip.Text = indexedLocation.Text;
            snip.IndexType = indexedLocation.IndexType;
            snip.DistanceFromTop = indexedLocation.Top;
            return snip;
        }

        public static bool IsAmericanDate(this IndexedLocation indexedLocation)
        {
            if (!(indexedLocation is IndexedAmericanDateLocation))
            {
                // A written-month date counts as both American and European, so both checks return
                // true for it.
                return indexedLocation is IndexedWrittenMonthDateLocation;
            }
            return true;
        }

        public static bool IsEuropeanDate(this IndexedLocation indexedLocation)
        {
            if (!(indexedLocation is IndexedEuropeanDateLocation))
            {
                return indexedLocation is IndexedWrittenMonthDateLocation;
            }

            return true;
        }

        public static (float Left, float Top, float Right, float Bottom) ToSnipCoordinates(this IndexedLocation indexedLocation)
        {
            return SnipUtils.RectangleFToCoordinates((indexedLocation.Document as IDocument).GetPageRotation(indexedLocation.PageNumber).InverseRotationFunction(indexedLocation.ToRectangleF()));
        }

        public static float CalculateCenterX(this RectangleF rect)
        {
            // The midpoint of the left and right edges; for example, Left 10 and Right 30 give 20.
            return 0.5f * (rect.Left + rect.Right);
        }

        public static float CalculateCenterY(this RectangleF rect)
        {
            return 0.5f * (rect.Top + rect.Bottom);
        }
    }
}
