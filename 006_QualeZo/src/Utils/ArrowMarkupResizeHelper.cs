/*
 * Decides which end of an arrow a mouse press grabs. An end within
 * CoreConstants.PointInRangeDistance of the mouse is selected; the start wins when both ends are
 * close, and neither is selected when both are far.
 */
using System.Drawing;

namespace QualeZo.Utils
{
    public class ArrowMarkupResizeHelper
    {
        public bool IsStartPointSelected { get; set; }
        public bool IsEndPointSelected { get; set; }

        public void DetermineDraggingPoint(PointF startPoint, PointF endPoint, PointF mousePoint)
        {

            IsStartPointSelected = PointFHelper.ArePointsInRange(startPoint, mousePoint, CoreConstants.PointInRangeDistance);
            IsEndPointSelected = PointFHelper.ArePointsInRange(endPoint, mousePoint, CoreConstants.PointInRangeDistance) && !IsStartPointSelected;

        }
    }
}
