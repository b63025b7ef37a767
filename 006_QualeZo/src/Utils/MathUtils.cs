using System;

namespace QualeZo.Utils
{
    public static class MathUtils
    {
        private const int MAX_ANGLE = 360;
        private const int MIN_ANGLE = 0;

        /// <summary>
        ///  Calculates the rotation angle between top and bottom coordinates
        /// </summary>
        /// <param name="topX">Top point x-coordinate</param>
        /// <param name="topY">Top point y-coordinate</param>
        /// <param name="bottomX">Bottom point x-coordinate</param>
        /// <param name="bottomY">Bottom point y-coordinate</param>
        public static double CalculateRotationAngle(float topX,
            float topY, float bottomX, float bottomY)
        {
            // The arguments are ordered so that a baseline pointing straight up from bottom to top
            // gives 0.
            var radianAngle = Math.Atan2(topX - bottomX, bottomY - topY);

            return ConvertRadiansToDegrees(radianAngle);
        }

        /// <summary>
        ///  Convert from radian value to degrees
        /// </summary>
        /// <param name="angle">Angle by radian</param>
        public static double ConvertRadiansToDegrees(double angle)
        {
            // Same as angle * 180 / PI. PI radians gives 180 degrees.
            return MAX_ANGLE * angle / (2 * Math.PI);
        }

        /// <summary>
        ///  Calculates the rotation angle between page angle and text angle
        /// </summary>
        /// <param name="topX">Top point x-coordinate</param>
        /// <param name="topY">Top point y-coordinate</param>
        /// <param name="bottomX">Bottom point x-coordinate</param>
        /// <param name="bottomY">Bottom point y-coordinate</param>
        /// <param name="pageAngle">Page angle</param>
        public static double CalculateRotationAngleRelativeToPageAngle(float topX,
            float topY, float bottomX, float bottomY, float pageAngle)
        {
            var angle = CalculateRotationAngle(topX, topY, bottomX, bottomY);

            return AdjustTextAngleBasedOnPageAngle(angle, pageAngle);
        }

        /// <summary>
        ///  Adjust text angle based on page angle
        /// </summary>
        /// <param name="textAngle">Text angle</param>
        /// <param name="pageAngle">Page angle</param>
        public static double AdjustTextAngleBasedOnPageAngle(double textAngle, double pageAngle)
        {
            if (textAngle < 0)
            {
                // Adding a negative angle to a full turn wraps it, so -30 becomes 330, and the modulo
                // below then gives 330 plus the page angle.
                textAngle = MAX_ANGLE + textAngle;
            }

            // C# % keeps the sign of the dividend, so a negative page angle can still give a
            // negative result.
            return (pageAngle + textAngle) % MAX_ANGLE;
        }

        /// <summary>
        ///  Removes the page angle from text angle.
        ///  
        ///  This is the opposite of AdjustTextAngleBasedOnPageAngle() and
        ///  is used when the annotation is created again on the page.
        /// </summary>
        /// <param name="textAngle">Text angle</param>
        /// <param name="pageAngle">Page angle</param>
        public static int RemovePageAngleInTextAngle(int textAngle, int pageAngle)
        {
            int newTextAngle;

            // The two branches use different formulas depending on whether the text angle is above
            // the page angle.
            if (textAngle > pageAngle)
            {
                newTextAngle = MAX_ANGLE - (textAngle - pageAngle);
            } else
            {
                newTextAngle = pageAngle - textAngle;
            }
            // A negative result falls back to MAX_ANGLE minus the text angle alone.
            if (newTextAngle < 0)
                newTextAngle = MAX_ANGLE - textAngle;

            return newTextAngle;
        }
    }
}
