/*
 * Models a markup annotation whose kind is a MarkupSnipType such as text, cross, check or arrow,
 * with its color, font size and arrow endpoints. Cross and check marks take their box size from
 * the font size. Arrows keep separate start and end points that resize and drag calls move. Clone
 * copies the markup state onto the base copy.
 */
using System;
using System.Drawing;
using QualeZo.Utils;
using static System.Math;
using DevExpress.Pdf;
namespace QualeZo.Models
{
    public class MarkupSnip : Snip
    {
        public static readonly int BASE_MARKUP_FONT_SIZE = 12;
        public static readonly string FONT = "Segoe UI";
        /// <summary>
        /// Factors applied to the font size when the FontSize setter sizes cross and check marks.
        /// </summary>
        public static readonly float HEIGHT_CORRECTION_FACTOR = 2.25f;
        public static readonly float WIDTH_CORRECTION_FACTOR = 1.75f;
        public MarkupSnip(
            Guid guid,
            Guid documentId,
            string fileName,
            string snipName,
            int pageNumber,
            float x1, 
            float y1, 
            float x2, 
            float y2,
            string content) : base(guid, documentId, fileName, snipName, pageNumber, x1, y1, x2, y2)
        {
            Content = content;
        }
        public MarkupSnipType MarkupType { get; set; }

        public Color Color { get; set; }

        private int fontSize;
        public int FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                // Only crosses and checks resize, and MarkupType must be set first or the box
                // stays as it is. FontSize 12 gives X2 = X1 + 27 and Y2 = Y1 + 21.
                if(MarkupType == MarkupSnipType.Cross || MarkupType == MarkupSnipType.Check)
                {
                    X2 = X1 + fontSize * HEIGHT_CORRECTION_FACTOR;
                    Y2 = Y1 + fontSize * WIDTH_CORRECTION_FACTOR;
                }
            }
        }

        public string Content { get; set; } //Will solely be needed if the markup is a text annotation: Contains the text to be visualized
        public bool IsEditing { get; set; } // Will solely be needed for text annotation 
        public bool IsDrawingArrow { get; set; } // Will solely be needed for arrow annotation
        /// <summary>
        /// Arrow endpoints, kept apart from the X1..X2 and Y1..Y2 box.
        /// </summary>
        public float ArrowStartX { get; set; }
        public float ArrowStartY { get; set; }
        public float ArrowEndX { get; set; }
        public float ArrowEndY { get; set; }

        public bool IsArrow()
        {
            return MarkupType == MarkupSnipType.Arrow;
        }

        public int GetFontSize()
        {
            // Zero means unset, so the 12-point base size is used instead.
            if (FontSize != 0)
            {
                return FontSize;
            }
            return BASE_MARKUP_FONT_SIZE;
        }
        public int GetTextMarkupFontSize()
        {
            // Twice the effective size: an unset size gives 24.
            return GetFontSize() * 2;
        }
        public void ExtendArrowBounds()
        {
            // Arrowsnips are stretched to the beginning and to the end of the pdf to handle clicking properly. 
            // If clicked somewhere between the two points of the snip and to the left or right of the arrow, the snip would still be selected
            // Therefore the snip gets stretched a bit
            if (Abs(X1-X2) < 10)
            {
                // A narrow box grows by 5 on each side: X1=100, X2=104 becomes 95..109, which is
                // wide enough that a second call changes nothing.
                X1 -= 5f;
                X2 += 5f;
            }
        }

        public PointF GetArrowDrawingStartPoint()
        {
            return new PointF(ArrowStartX, ArrowStartY);
        }
        public PointF GetArrowDrawingEndPoint()
        {
            return new PointF(ArrowEndX, ArrowEndY);
        }

        /// <summary>
        /// Text, cross and check markup keep fixed-size boxes.
        /// </summary>
        public bool IsNotResizable()
        {
            return MarkupType == MarkupSnipType.Text || MarkupType == MarkupSnipType.Cross || MarkupType == MarkupSnipType.Check;
        }

        public void UpdateArrowCoordinate(PdfPoint endPosition, ArrowMarkupResizeHelper arrowMarkupResizeHelper)
        {
            if(!IsArrow())
            {
                return;
            }
            // The end point wins: while drawing, or with the end handle selected, the position
            // moves the end and the method returns.
            if(IsDrawingArrow || arrowMarkupResizeHelper.IsEndPointSelected)
            {
                ArrowEndX = (float)endPosition.X;
                ArrowEndY = (float)endPosition.Y;
                return;
            }
            // Otherwise the start moves only if the start handle is selected; with neither handle
            // selected nothing changes.
            if(arrowMarkupResizeHelper.IsStartPointSelected)
            {
                ArrowStartX = (float)endPosition.X;
                ArrowStartY = (float)endPosition.Y;
            }
        }

        public void DragArrowCoordinate(PdfPoint startPoint, PdfPoint endPoint)
        {
            if(!IsArrow())
            {
                return;
            }
            // Both endpoints shift by the same drag delta: a start at (10,10) dragged from (0,0)
            // to (3,-2) ends at (13,8). The box coordinates are not changed here.
            ArrowStartX += (float)(endPoint.X - startPoint.X);
            ArrowStartY += (float)(endPoint.Y - startPoint.Y);
            ArrowEndX += (float)(endPoint.X - startPoint.X);
            ArrowEndY += (float)(endPoint.Y - startPoint.Y);
        }
        public MarkupSnip Clone()
        {
            MarkupSnip snip = (MarkupSnip)base.Clone();
            // MarkupType is copied before FontSize so the setter resizes cross and check clones
            // from the copied size.
            snip.MarkupType = MarkupType;
            snip.Color = Color;
            snip.FontSize = FontSize;
            snip.Content = Content;
            // Arrow points are copied only for arrows; for other kinds these four values are not
            // set here.
            if(IsArrow())
            {
                snip.ArrowStartX = ArrowStartX;
                snip.ArrowStartY = ArrowStartY;
                snip.ArrowEndX = ArrowEndX;
                snip.ArrowEndY = ArrowEndY;
            }
            return snip;
        }
    }
}
