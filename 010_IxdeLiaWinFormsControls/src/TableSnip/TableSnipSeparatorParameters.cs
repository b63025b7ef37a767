/*
 * Carries one separator's geometry and state flags to the drawers, which both read it and write to
 * it. The separator drawers trim LineStart or LineEnd, and the header drawer sets IsRow.
 */
using System.Drawing;

namespace IxdeLia.WinForms.Controls.TableSnip
{
    public class TableSnipSeparatorParameters
    {
        public PointF LineStart { get; set; }
        public PointF LineEnd { get; set; }
        public PointF? HandleLocation { get; set; }
        
        public bool IsNewSeparator { get; set; }
        public bool IsRow { get; set; }
        public bool IsEditableSnip { get; set; }
        public bool IsCursorHovering { get; set; }
        public bool IsPressing { get; set; }
        public int Rotation { get; set; }

        public TableSnipSeparatorParameters(PointF lineStart, PointF lineEnd)
        {
            LineStart = lineStart;
            LineEnd = lineEnd;
        }
    }
}
