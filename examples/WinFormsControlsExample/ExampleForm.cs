using System;
using System.Drawing;
using System.Windows.Forms;
using IxdeLia.WinForms.Controls.TableSnip;

namespace IxdeLia.WinForms.Controls.Example
{
    /// <summary>
    /// Shows the folder picker beside a table snip painted with the separator drawers.
    /// </summary>
    public class ExampleForm : Form
    {
        public FolderBrowser FolderBrowser { get; } = new FolderBrowser { Dock = DockStyle.Left, Width = 320 };
        public Label PathLabel { get; } = new Label { Dock = DockStyle.Bottom, Height = 24 };

        public ExampleForm()
        {
            Text = "IxdeLia.WinForms.Controls example";
            ClientSize = new Size(760, 420);
            var snip = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            snip.Paint += (sender, e) => DrawSnip(e.Graphics, snip.ClientSize);
            // The Fill panel is added first because WinForms docks from the last added control
            // backwards. The left picker and the bottom label take their strips first, and the
            // panel gets what is left.
            Controls.Add(snip);
            Controls.Add(FolderBrowser);
            Controls.Add(PathLabel);
            // A null path shows "(none)", so the label never goes blank without a reason.
            FolderBrowser.SelectedPathChanged += (sender, path) => PathLabel.Text = path ?? "(none)";
        }

        /// <summary>
        /// Paints a 3 x 3 table: a header line with its hovered REMOVE HEADER box, an existing row
        /// and column divider, and a new (dashed) row and column divider.
        /// </summary>
        public static void DrawSnip(Graphics graphics, Size size)
        {
            var drawer = new TableSnipElementDrawer();
            // This leaves a 20-unit margin on the right and bottom. For the self-test's 600 x 300
            // bitmap, right is 580 and bottom is 280.
            float right = size.Width - 20, bottom = size.Height - 20;
            // The self-test samples pixels at (100, 60) and (100, 140). Moving the header or the
            // first row line off those y values breaks its colour checks.
            drawer.DrawHeaderSeparator(graphics, new TableSnipSeparatorParameters(new PointF(20, 60), new PointF(right, 60))
            {
                IsEditableSnip = true, IsCursorHovering = true, HandleLocation = new PointF(right / 2, 60)
            });
            drawer.DrawSeparator(graphics, new TableSnipSeparatorParameters(new PointF(20, 140), new PointF(right, 140))
            {
                IsRow = true, IsEditableSnip = true, HandleLocation = new PointF(right / 2, 140)
            });
            drawer.DrawSeparator(graphics, new TableSnipSeparatorParameters(new PointF(20, 220), new PointF(right, 220))
            {
                IsRow = true, IsNewSeparator = true, IsEditableSnip = true
            });
            // The columns sit at a third and two thirds of right. For a 580 right they fall at
            // about 193.3 and 386.7, so x = 100 stays clear of both.
            drawer.DrawSeparator(graphics, new TableSnipSeparatorParameters(new PointF(right / 3, 20), new PointF(right / 3, bottom))
            {
                IsEditableSnip = true, IsPressing = true, HandleLocation = new PointF(right / 3, bottom / 2)
            });
            drawer.DrawSeparator(graphics, new TableSnipSeparatorParameters(new PointF(2 * right / 3, 20), new PointF(2 * right / 3, bottom))
            {
                IsNewSeparator = true, IsEditableSnip = true
            });
        }
    }
}
