/*
 * Adjusts the top-left and bottom-right StatementPoints of a drawn area for a page rotation of 90,
 * 180 or 270 degrees, using each point's own Width and Height; any other angle leaves the
 * coordinates unchanged. It also holds one shared font for tickmark text.
 */
using ObreLix.Views.Controls;
using System.Drawing;

namespace ObreLix.Resources.Extensions
{
    public static class DrawableExtensions
    {
        public static (StatementPoint tlPoint, StatementPoint brPoint) Rotate(StatementPoint tlPoint, StatementPoint brPoint, int rotationAngle)
        {

            // Page, Height and Width are copied unchanged; only X and Y are recomputed.
            StatementPoint _tlPoint = new StatementPoint
            {
                X = RotateTopX(tlPoint.X, tlPoint.Width, rotationAngle),
                Y = RotateTopY(tlPoint.Y, tlPoint.Height, rotationAngle),
                Page = tlPoint.Page,
                Height = tlPoint.Height,
                Width = tlPoint.Width
            };

            StatementPoint _brPoint = new StatementPoint
            {
                X = RotateBottomX(brPoint.X, brPoint.Width, rotationAngle),
                Y = RotateBottomY(brPoint.Y, brPoint.Height, rotationAngle),
                Page = brPoint.Page,
                Height = brPoint.Height,
                Width = brPoint.Width
            };

            return (_tlPoint, _brPoint);


        }

        public static double RotateTopX(double x, double width, int angle)
        {
            // Mirrors X across the width: width 600 and x 100 at 180 give 500.
            return (angle == 270 || angle == 180) ? (width - x ):x;
        }

        public static double RotateTopY(double y, double height, int angle)
        {
            return (angle == 180) ? (0) :
                   (angle == 90) ? (height - y) :
                   y;
        }

        public static double RotateBottomX(double x, double width, int angle)
        {
            // At 270 the bottom-right X moves to the full width instead of being mirrored.
            return (angle == 270) ? (width): 
                   (angle ==  180) ? (width - x):
                   x;
        }

        public static double RotateBottomY(double y, double height, int angle)
        {
            return (angle == 180 || angle == 90) ? (height) : 
                   y;
        }

        /// <summary>
        /// Created once and shared by all callers, in 8-point bold.
        /// </summary>
        public static readonly Font TickmarkFont = new Font("Segoe UI Symbol", 8, FontStyle.Bold);
    }
}
