/*
 * Lets a type produce its area as a System.Drawing RectangleF.
 */
using System.Drawing;

namespace QualeZo.Interfaces
{
    public interface IConvertableToRectangleF
    {
        RectangleF ToRectangleF();
    }
}
