using System;
using System.Drawing;

namespace QualeZo.Models
{
    /// <summary>
    ///     Store and associated rotation data for a specific page in a PDF file.
    /// </summary>
    public class PageRotationData
    {
        #region Constants
        /// <summary>
        ///     Maximum rotation of a page, in degrees.
        /// </summary>
        private const int MAX_ANGLE = 360;
        private const int ROTATION_STEP = 90;
        #endregion

        public int Rotation { get; set; }

        public double ActualRotation { get; set; }

        public Func<RectangleF, RectangleF> RotationFunction { get; set; }

        public Func<RectangleF, RectangleF> InverseRotationFunction { get; set; }

        public Func<RectangleF, RectangleF> TopLeftToBitMiracleRotationFunction { get; set; }

        /// <summary>
        /// Get the rounded rotation in the context of <value>ROTATION_STEP</value> and <value>MAX_ANGLE</value>.
        /// </summary>
        /// <returns>The value from 0 to <value>MAX_ANGLE</value> corresponding to the rounded rotation of this page, by increments of <value>ROTATION_STEP</value> degrees.</returns>
        public int GetRoundedRotation()
        {
            // Snaps to the nearest quarter turn and folds into 0 to 359. For example, -80 rounds
            // to -90, then 270; 350 rounds to 360, then 0.
            double rounded = Math.Round(ActualRotation / ROTATION_STEP) * ROTATION_STEP;
            if(rounded < 0)
            {
                rounded += MAX_ANGLE;
            }
            return (int)(rounded % MAX_ANGLE);
        }
    }
}
