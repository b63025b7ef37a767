/*
 * Holds a page number and a point on the viewer. The constructor sets both, and the private
 * setters keep outside code from changing them later.
 */
using System.Drawing;

namespace ObreLix.Models
{
    public class FlyoutLocation
    {
        public int PageNumber { get; private set; }

        public PointF LocationOnViewer { get; private set; }

        public FlyoutLocation(int pageNumber, PointF locationOnViewer)
        {
            this.PageNumber = pageNumber;
            this.LocationOnViewer = locationOnViewer;
        }
    }
}
