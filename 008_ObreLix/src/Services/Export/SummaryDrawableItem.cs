/*
 * Pairs a rectangle and text with the font settings used to draw them, optionally tied to a
 * ReviewItem. The constructor defaults that ReviewItem to null, so plain text entries need none.
 */
using QualeZo.Models;
using ObreLix.Models.Settings;
using System.Drawing;

namespace ObreLix.Services.Export
{
    public struct SummaryDrawableItem
    {
        public RectangleF Rect { get; set; }

        public string Text { get; set; }

        public DrawableFontSettings FontSettings { get; set; }

        public ReviewItem? ReviewItem { get; set; }

        public SummaryDrawableItem(RectangleF _rect, string _text, DrawableFontSettings _fontSettings, ReviewItem _reviewItem = null)
        {
            Rect = _rect;
            Text = _text;
            FontSettings = _fontSettings;
            ReviewItem = _reviewItem;
        }
    }
}
