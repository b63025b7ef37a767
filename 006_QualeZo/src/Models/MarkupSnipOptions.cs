/*
 * Carries the markup type and color to apply, with the red from CoreConstants as the default
 * color.
 */
using System;
using System.Drawing;

namespace QualeZo.Models
{
    public class MarkupSnipOptions
    {
        public MarkupSnipType Type { get; set; }
        public Color Color { get; set; } = CoreConstants.MARKUP_DEFAULT_RED_COLOR;
    }
}
