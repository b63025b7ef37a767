using System.Collections.Generic;

namespace IxdeLia.Pdf.Parser.Models
{
    /// <summary>
    /// A word of the text layer; its Text is its characters' UnicodeData joined.
    /// </summary>
    public class Word
    {
        public Word(string text, OrientedRectangle rectangle, List<Character> characters)
        {
            Text = text;
            Rectangle = rectangle;
            Characters = characters;
        }

        public string Text { get; }

        public OrientedRectangle Rectangle { get; }

        public List<Character> Characters { get; }
    }
}
