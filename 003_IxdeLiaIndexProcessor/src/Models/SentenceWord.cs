using System;
using System.Collections.Generic;
using System.Drawing;
using IxdeLia.Index.Processor.Interfaces;

namespace IxdeLia.Index.Processor.Models
{
    /// <summary>
    /// A class that implements <see cref="ISentenceWord"/>. Takes a word and a rotation function, and calculates some additional properties.
    /// </summary>
    class SentenceWord : ISentenceWord
    {
        public string Text { get; private set; }
        public List<IPdfCharacter> Characters { get; private set; }
        public IPdfWord OriginalWord { get; private set; }
        public RectangleF BaseRect { get; private set; }
        public RectangleF BaseRectWithMargin { get; private set; }

        /// <summary>
        /// Creates a SentenceWord from an IPdfWord and a rotation function.
        /// </summary>
        public SentenceWord(IPdfWord word, Func<IOrientedRectangle, RectangleF> rotationFunc)
        {
            Text = word.Text;
            Characters = word.Characters;
            OriginalWord = word;
            BaseRect = rotationFunc(word.Rectangle);
            // Widens the box by about three quarters of the average character width on each side;
            // a 40 wide word of 4 characters adds 7.45 per side.
            var extraX = BaseRect.Width / Math.Max(Text.Length, 1) * 0.745f;
            // The height shrinks by a quarter on the top and on the bottom, so the margin box is
            // half as tall.
            var extraY = BaseRect.Height * 0.25f;
            BaseRectWithMargin = new RectangleF(BaseRect.X - extraX, BaseRect.Y + extraY, BaseRect.Width + 2 * extraX, BaseRect.Height - 2 * extraY);
        }
    }
}
