/*
 * Maps a word box given in source-image pixels onto a page whose size is the image scaled by
 * SourceImageScale / StandardDPI, and returns its four corners. Setup stores the image size, text
 * angle and scale, and every public method re-runs the size and scale guards. Calling one before a
 * valid Setup therefore throws InvalidOperationException. For text angles 90 and 270 the axes are
 * swapped, and 270 also gets a 180-degree turn about the page centre. Any other angle is applied
 * directly as a rotation about that centre.
 */
using System;
using System.Drawing;

namespace QualeZo.Services.AzureTools
{
    public class NonLatinToVisionOcrCoordinateConverter : INonLatinToVisionOcrCoordinateConverter
    {
        public float SourceImageScale { get; private set; }
        public int SourceImageWidth { get; private set; }
        public int SourceImageHeight { get; private set; }
        public int UniversalOcrTextAngle { get; private set; }

        /// <summary>
        /// Each property is assigned before its guard runs, so a bad argument throws with earlier
        /// properties already updated and the bad value stored. A zero height, for example, makes
        /// later calls throw too.
        /// </summary>
        public void Setup(int sourceImageWidth, int sourceImageHeight, int universalOcrTextAngle, float sourceImageScale)
        {
            SourceImageWidth = sourceImageWidth;
            GuardPageWith();
            SourceImageHeight = sourceImageHeight;
            GuardPageHeight();
            UniversalOcrTextAngle = universalOcrTextAngle;
            GuardAngle();
            SourceImageScale = sourceImageScale;
            GuardScale();
        }

        /// <summary>
        /// The target size is not swapped for landscape angles: this always scales the source
        /// width, as GetTargetPageHeight does with the height.
        /// </summary>
        public float GetTargetPageWidth()
        {
            GuardPageWith();
            GuardScale();
            return ScaleValue(SourceImageWidth);
        }

        public float GetTargetPageHeight()
        {
            GuardPageHeight();
            GuardScale();
            return ScaleValue(SourceImageHeight);
        }

        /// <summary>
        /// offsetX and offsetY are the box width and height in source pixels, and the corners are
        /// scaled, swapped for landscape, then rotated when the derived angle is non-zero.
        /// </summary>
        public PointF[] ConvertToVisionCoordinates(int x, int offsetX,
                                          int y, int offsetY)
        {
            GuardPageWith();
            GuardPageHeight();
            GuardScale();
            PointF[] points = ConvertToPoints(x, offsetX, y, offsetY, IsLandscape());
            PointF center = GetCenterPoint();
            int rotationAngle = GetRotationAngle();
            var rotatedPoints = new PointF[4];

            for (int i = 0; i < points.Length; i++)
            {
                if (rotationAngle != 0)
                {
                    rotatedPoints[i] = RotatePoint(points[i], center, rotationAngle);

                }
                else
                {
                    rotatedPoints[i] = points[i];
                }
            }

            return rotatedPoints;
        }

        private PointF GetCenterPoint()
        {
            float scaledVisionPageWidth = ScaleValue(SourceImageWidth);
            float scaledVisionPageHeight = ScaleValue(SourceImageHeight);
            return new PointF(scaledVisionPageWidth / 2, scaledVisionPageHeight / 2);
        }

        /// <summary>
        /// An angle of 90 needs no turn beyond the axis swap, and 270 becomes 180 after the same
        /// swap, while 0, 180 or any other angle up to 360 is used unchanged.
        /// </summary>
        private int GetRotationAngle()
        {
            switch (UniversalOcrTextAngle)
            {
                case 90:
                    return 0;
                case 270:

                    return 180;
            }

            return UniversalOcrTextAngle;
        }

        private PointF[] ConvertToPoints(int x, int offsetX,
                              int y, int offsetY, bool landsacape)
        {
            float scaledX = ScaleValue(x);
            float scaledY = ScaleValue(y);
            float scaledOffsetX = ScaleValue(offsetX);
            float scaledOffsetY = ScaleValue(offsetY);
            var points = new PointF[4];
            if (landsacape)
            {
                float scaledSourceImageHeight = ScaleValue(SourceImageHeight);

                // With a scale factor of 1, height 1000, x 100, offsetX 50, y 200 and offsetY 20,
                // the corners for indices 0 to 3 are (200, 900), (200, 850), (220, 850) and (220,
                // 900). A larger source x therefore gives a smaller target y.
                points[0] = new PointF(scaledY, scaledSourceImageHeight - scaledX);
                points[3] = new PointF(scaledY + scaledOffsetY, scaledSourceImageHeight - scaledX);
                points[2] = new PointF(scaledY + scaledOffsetY, scaledSourceImageHeight - (scaledX + scaledOffsetX));
                points[1] = new PointF(scaledY, scaledSourceImageHeight - (scaledX + scaledOffsetX));

                return points;
            }

            // With y growing downward, the portrait corners run top-left, top-right, bottom-right,
            // bottom-left.
            points[0] = new PointF(scaledX, scaledY);
            points[1] = new PointF(scaledX + scaledOffsetX, scaledY);
            points[2] = new PointF(scaledX + scaledOffsetX, scaledY + scaledOffsetY);
            points[3] = new PointF(scaledX, scaledY + scaledOffsetY);

            return points;
        }

        private bool IsLandscape()
        {
            return UniversalOcrTextAngle == 270 || UniversalOcrTextAngle == 90;
        }

        private float ScaleValue(float value)
        {
            // The int arguments are widened to float, and the multiplication comes before the
            // division, so the value is multiplied by SourceImageScale and then divided by
            // StandardDPI.
            return value * SourceImageScale / CoreConstants.StandardDPI;
        }

        /// <summary>
        /// With y growing downward, a positive angle turns clockwise on the page, so 180 degrees
        /// maps (cx + 10, cy) to (cx - 10, cy) up to float rounding.
        /// </summary>
        private static PointF RotatePoint(PointF point, PointF center, float angle)
        {
            // Convert the angle from degrees to radians
            float radians = angle * (float)Math.PI / 180f;

            // Translate the point to the origin (relative to the center)
            float translatedX = point.X - center.X;
            float translatedY = point.Y - center.Y;

            // Rotate the point
            float rotatedX = translatedX * (float)Math.Cos(radians) - translatedY * (float)Math.Sin(radians);
            float rotatedY = translatedX * (float)Math.Sin(radians) + translatedY * (float)Math.Cos(radians);

            // Translate the point back to its original position
            float finalX = rotatedX + center.X;
            float finalY = rotatedY + center.Y;

            return new PointF(finalX, finalY);
        }

        private void GuardScale()
        {
            if (SourceImageScale <= 0)
            {
                throw new InvalidOperationException("SourceImageScale must be greater than 0");
            }
        }

        private void GuardPageHeight()
        {
            if (SourceImageHeight <= 0)
            {
                throw new InvalidOperationException("SourceImageHeight must be greater than 0");
            }

        }

        private void GuardPageWith()
        {
            if (SourceImageWidth <= 0)
            {
                throw new InvalidOperationException("SourceImageWidth must be greater than 0");
            }
        }
        private void GuardAngle()
        {
            // Both 0 and 360 are accepted, and this check runs only in Setup, not in the
            // conversion methods.
            if (UniversalOcrTextAngle < 0 || UniversalOcrTextAngle > 360)
            {
                throw new InvalidOperationException("UniversalOcrTextAngle must be between 0 and 360");
            }
        }
    }
}
