/*
 * Puts separator painting behind an interface. Each call builds a one-shot drawer for an ordinary
 * or a header separator over the given Graphics and parameters, so no drawer outlives the call,
 * though the drawers do rewrite fields of the parameters object.
 */
using System.Drawing;

namespace IxdeLia.WinForms.Controls.TableSnip
{
    public interface ITableSnipElementDrawer
    {
        void DrawSeparator(Graphics graphics, TableSnipSeparatorParameters parameters);
        void DrawHeaderSeparator(Graphics graphics, TableSnipSeparatorParameters parameters);
    }

    public class TableSnipElementDrawer : ITableSnipElementDrawer
    {
        public void DrawSeparator(Graphics graphics, TableSnipSeparatorParameters parameters)
        {
            new TableSnipSeparatorDrawer(graphics, parameters).Draw();
        }

        public void DrawHeaderSeparator(Graphics graphics, TableSnipSeparatorParameters parameters)
        {
            new TableSnipHeaderSeparatorDrawer(graphics, parameters).Draw();
        }
    }
}
