/*
 * Adds small square markers to a WPF canvas that serves as a scrollbar track, one marker per call.
 * Nothing here removes markers, so they accumulate on the canvas.
 */
using IxdeLia.Wpf.Common.Extensions;
using ObreLix.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ObreLix.Drawing
{
    public class ScrollbarDrawer : IScrollbarDrawer
    {
        private const float SCROLLBAR_HIGHLIGHTS_WIDTH_HEIGHT = 4;

        private readonly Canvas scrollBar;

        public ScrollbarDrawer(Canvas _scrollBar)
        {
            scrollBar = _scrollBar;
        }

        public void DrawRectangle(System.Drawing.Color color, double y)
        {
            Rectangle myRect = new Rectangle();
            // Stroke and fill both keep the source colour's own alpha.
            myRect.Stroke = new SolidColorBrush(color.ToDrawingMediaColor(color.A));
            myRect.Fill = new SolidColorBrush(color.ToDrawingMediaColor(color.A));
            myRect.Width = SCROLLBAR_HIGHLIGHTS_WIDTH_HEIGHT;
            myRect.Height = SCROLLBAR_HIGHLIGHTS_WIDTH_HEIGHT;

            // y is a fraction of the canvas height: an ActualHeight of 600 and a y of 0.25 put the
            // marker's top at 150, truncated to an int.
            int pdfHeight = (int)(scrollBar.ActualHeight * y);
            // Add the Rectangle to the Canvas
            Canvas.SetLeft(myRect, 0);
            Canvas.SetTop(myRect, pdfHeight);
            scrollBar.Children.Add(myRect);
        }
    }
}
