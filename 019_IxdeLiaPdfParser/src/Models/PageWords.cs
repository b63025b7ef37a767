using System.Collections.Generic;

namespace IxdeLia.Pdf.Parser.Models
{
    /// <summary>
    /// The words of one page. Rotate is the page's /Rotate (clockwise degrees: 0, 90, 180, 270);
    /// Width and Height are the unrotated crop box in points, the space the word rectangles are in.
    /// </summary>
    public class PageWords
    {
        public PageWords(int pageNumber, List<Word> words, int rotate, double width, double height)
        {
            PageNumber = pageNumber;
            Words = words;
            Rotate = rotate;
            Width = width;
            Height = height;
        }

        /// <summary>1-based.</summary>
        public int PageNumber { get; }

        public List<Word> Words { get; }

        public int Rotate { get; }

        public double Width { get; }

        public double Height { get; }
    }
}
