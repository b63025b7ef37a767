namespace GalmeRo.Drawings
{
    /// <summary>
    /// Contract of <see cref="DefaultStyleProvider"/>.
    /// </summary>
    public interface IStyleProvider
    {
        System.Windows.Media.Color AcceptedColor { get; }

        System.Windows.Media.Color DeclinedColor { get; }

        System.Windows.Media.Color ContextHighlightColor { get; }

        System.Windows.Media.Color Grey70 { get; }

        /// <summary>
        /// From here on these are System.Drawing colours, not WPF media colours. The two types do
        /// not convert implicitly.
        /// </summary>
        System.Drawing.Color CalculationSelectionPenColor { get; }

        System.Drawing.Color CalculationSelectionFillColor { get; }

        System.Drawing.Color SelectionPenColor { get; }

        System.Drawing.Color SelectionFillColor { get; }
    }
}
