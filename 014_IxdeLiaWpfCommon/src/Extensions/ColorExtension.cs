using System.Windows.Media;

namespace IxdeLia.Wpf.Common.Extensions
{
    public static class ColorExtension
    {
        /// <summary>
        /// Alpha defaults to the source colour's alpha unless a value is passed.
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this Color color, int alpha = -1)
        {
            return System.Drawing.Color.FromArgb(alpha < 0 ? color.A : alpha, color.R, color.G, color.B);
        }
        /// <summary>
        /// Alpha defaults to the source colour's alpha unless a value is passed.
        /// </summary>
        public static Color ToDrawingMediaColor(this System.Drawing.Color color, int alpha = -1)
        {
            return Color.FromArgb((byte)(alpha < 0 ? color.A : alpha), color.R, color.G, color.B);
        }
    }
}
