/*
 * Internal view of a sentence word that pairs its text and characters with the source PDF word and
 * two rectangles.
 */
using System.Collections.Generic;
using System.Drawing;

namespace IxdeLia.Index.Processor.Interfaces
{
    internal interface ISentenceWord
    {
        string Text { get; }
        IPdfWord OriginalWord { get; }
        List<IPdfCharacter> Characters { get; }
        RectangleF BaseRect { get; }
        RectangleF BaseRectWithMargin { get; }
    }
}
