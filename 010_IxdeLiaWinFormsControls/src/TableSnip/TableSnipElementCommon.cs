/*
 * Holds the stroke colour shared by signs, grip lines and captions, and builds a pen from it.
 * While pressed, the pen uses a variant at alpha 179; callers dispose each pen.
 */
namespace IxdeLia.WinForms.Controls.TableSnip
{
    public static class TableSnipElementCommon
    {
        public static readonly System.Drawing.Color LinesColor = System.Drawing.Color.White;
        public static readonly System.Drawing.Color LinesColorPressing = System.Drawing.Color.FromArgb(179, LinesColor);

        public static System.Drawing.Pen GetLinesPen(TableSnipSeparatorParameters parameters)
        {
            return new System.Drawing.Pen(parameters.IsPressing ? LinesColorPressing : LinesColor);
        }
    }
}
