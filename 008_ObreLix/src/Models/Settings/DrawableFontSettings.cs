/*
 * Pairs a font with a colour. The font is fixed at construction, but the colour can still be
 * changed afterwards.
 */
using System.Drawing;

namespace ObreLix.Models.Settings
{
    public class DrawableFontSettings
    {

        public DrawableFontSettings(Font _font, Color _color)
        {
            Font = _font;
            Color = _color;
        }

        public Font Font { get; private set; }
        public Color Color { get; set; }
    }
}
