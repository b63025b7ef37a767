using System.Drawing;

namespace ObreLix.Drawing;

/// <summary>
/// Maps page coordinates to screen rectangles on rotated pages, where the pdf axes no longer match
/// the view.
/// </summary>
public interface IRotatedPageCoordinateConverter
{
    /// <summary>
    /// Creates a rectangle for a line, the non-rotated rectangle coordinates
    /// are provided as x1,y2 and x2,y2 which assume the rotated page.
    /// Those properties will be rotated as well as the rectangle by the called on the angle.
    /// </summary>
    /// <returns>Rectangle</returns>
    Rectangle CreateLineCoordinates(double x1, double y1, double x2, double y2, int pageNumber, double borderSize, int angle);
}
