using System.Drawing;

namespace IxdeLia.Index.Processor.Interfaces
{
    /// <summary>
    /// Interface for a rectangle in an oriented vector of a main document (in pdf format)
    /// OrientedRectangle has x, y, width and height alongside an angle which is used to reference how the rectangles intercepts to the vector.
    /// Note: This interface is bound to the respective PDF services which were used to create the indexes
    /// </summary>
    public interface IOrientedRectangle
    {
        double X { get; }
        double Y { get; }
        double Width { get; }
        double Height { get; }
        double Angle { get; }
        RectangleF BoundingRectangle { get; }
    }
}
