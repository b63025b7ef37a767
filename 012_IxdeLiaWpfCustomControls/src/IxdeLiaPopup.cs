/*
 * A Popup that, once SetPlacement has been called, positions itself through a custom callback. The
 * callback shifts the popup left and/or up whenever its right or bottom edge would pass a given
 * limit, leaving a 10-unit gap. The limits are compared with screen coordinates from
 * PointToScreen, so callers must give them in that same space.
 */
namespace IxdeLia.Wpf.CustomControls;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

using Point = System.Windows.Point;

[ContentProperty("Child")]
[DefaultEvent("Opened")]
[DefaultProperty("Child")]
[Localizability(LocalizationCategory.None)]
public class IxdeLiaPopup : Popup
{
    double boundaryX;
    double boundaryY;
    
    const int boundarySpacing = 10;
    
    public void SetPlacement(double maxX, double maxY)
    {
        boundaryX = maxX;
        boundaryY = maxY;
        
        Placement = PlacementMode.Custom;
        CustomPopupPlacementCallback = PopupPlacementCallback;
    }
    
    /// <summary>
    /// Example: with offset zero, a popup at screen X 900 with width 200 and boundaryX 1000
    /// overflows by 100, so horizontalOffset becomes -110 and its right edge lands at 990. The
    /// returned point is the shift alone, relative to the placement target's top-left.
    /// PlacementTarget must be set for the PointToScreen call.
    /// </summary>
    CustomPopupPlacement[] PopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
    {
        var popupPosition = PlacementTarget.PointToScreen(new Point(offset.X, offset.Y));

        var elementWidth = popupSize.Width;
        var elementHeight = popupSize.Height;

        var horizontalOffset = 0.0;
        var verticalOffset = 0.0;
        if (PopupIsOutsideOfBoundaries(popupPosition, elementWidth, elementHeight))
        {
            if (popupPosition.X + elementWidth > boundaryX)
            {
                horizontalOffset = -(popupPosition.X + elementWidth - boundaryX + boundarySpacing + 0);
            }
            if (popupPosition.Y + elementHeight > boundaryY)
            {
                verticalOffset = -(popupPosition.Y + elementHeight - boundaryY + boundarySpacing + 0);
            }
        }
        
        var popupOffset = new CustomPopupPlacement(new Point(horizontalOffset, verticalOffset), PopupPrimaryAxis.Vertical);

        CustomPopupPlacement[] ttplaces = [popupOffset];
        return ttplaces;
    }
    
    /// <summary>
    /// True when either the right edge passes boundaryX or the bottom edge passes boundaryY; each
    /// axis is then corrected separately.
    /// </summary>
    bool PopupIsOutsideOfBoundaries(Point popupPosition, double elementWidth, double elementHeight)
    {
        return (popupPosition.X + elementWidth > boundaryX) || (popupPosition.Y + elementHeight > boundaryY);
    }
}
