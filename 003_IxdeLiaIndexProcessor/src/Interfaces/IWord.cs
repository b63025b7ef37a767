using System.Drawing;

namespace IxdeLia.Index.Processor.Interfaces
{
    /// <summary>
    /// Interface for a word on a main document page
    /// </summary>
    public interface IWord
    {
        RectangleF Rectangle { get; }
        string Text { get; }
        double Angle { get; }
    }
}
