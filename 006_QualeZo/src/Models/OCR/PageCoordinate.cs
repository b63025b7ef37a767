/*
 * Mutable page geometry: horizontal and vertical DPI, width, height and angle, with no checks or
 * units enforced here.
 */
namespace QualeZo.Models.OCR
{
    public class PageCoordinate
    {
        public float HorizontalDpi { get; set; }
        public float VerticalDpi { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Angle { get; set; }
    }
}
