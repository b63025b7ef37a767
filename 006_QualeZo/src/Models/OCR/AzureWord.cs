/*
 * One recognized word with its text, bounding rectangle and angle, all set once by an internal
 * constructor.
 */
using IxdeLia.Index.Processor.Interfaces;
using System.Drawing;

namespace QualeZo.Models.OCR
{
    public class AzureWord : IWord
    {
        public double Angle { get; }
        public RectangleF Rectangle { get; }
        public string Text { get; }
        internal AzureWord(double angle, RectangleF rectangle, string text)
        {
            Angle = angle;
            Rectangle = rectangle;
            Text = text;
        }
    }
}
