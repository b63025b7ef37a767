namespace IxdeLia.Pdf.Parser.Models
{
    /// <summary>
    /// One drawn glyph. UnicodeData can hold more than one character for a ligature glyph ("fi").
    /// </summary>
    public class Character
    {
        public Character(string unicodeData, OrientedRectangle rectangle)
        {
            UnicodeData = unicodeData;
            Rectangle = rectangle;
        }

        public string UnicodeData { get; }

        public OrientedRectangle Rectangle { get; }
    }
}
