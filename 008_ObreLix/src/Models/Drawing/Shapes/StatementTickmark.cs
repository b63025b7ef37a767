namespace ObreLix.Models.Drawing.Shapes
{
    using System;
    using System.Drawing;

    using ObreLix.Interfaces;

    /// <summary>
    /// A tickmark tied to a Target box. It is drawn at Position, which starts unset and only
    /// changes through the setter or Move.
    /// </summary>
    public class StatementTickmark : IDrawableShape
    {
        public bool IsSelected { get; set; }

        /// <summary>
        /// Starts true and becomes false only once Move succeeds, so the flag records whether the
        /// tickmark was ever dragged.
        /// </summary>
        public bool OriginalPosition { get; private set; } = true;

        public StatementBox Target { get; private set; }

        public StatementBox Position { get; set; }

        public RectangleF LocationBox
        {
            get
            {
                // Returns an empty rectangle when there is no Position, so reading the box never
                // throws.
                return this.Position?.LocationBox ?? default;
            }
        }

        public string Text { get; }

        public System.Drawing.Font Font { get; }

        public System.Drawing.Color Color { get; }

        public int Angle { get; set; }

        public StatementTickmark(StatementBox _target, string _text, System.Drawing.Color _color, System.Drawing.Font _font, int _angle = 0)
        {
            this.Target = _target;
            this.Color = _color;
            this.Font = _font;
            this.Text = _text;
            this.OriginalPosition = true;
            this.Angle = _angle;
        }

        public void Draw(ObreLix.Interfaces.IStatementPageDrawer drawer)
        {
            drawer.DrawTickmark(this);
        }

        /// <summary>
        /// Moves the reference tickmark position to where the tickmark has been moved to
        /// </summary>
        /// <param name="deltaX">The difference between where the tickmark was located and where it was dropped</param>
        /// <param name="deltaY">The difference between where the tickmark was located and where it was dropped</param>
        public void Move(float deltaX, float deltaY)
        {
            // Moving needs a real box to offset. Without a Position there is nothing to translate.
            if (this.Position == null)
            {
                throw new InvalidOperationException("Can not move tickmark with default Position");
            }

            // Shifts the top-left corner by the drop delta and keeps the width and height. For
            // example, (10,20,30,5) moved by (+4,-2) becomes (14,18,30,5).
            var newLocation = new RectangleF(this.LocationBox.Left + deltaX, this.LocationBox.Top + deltaY, this.LocationBox.Right - this.LocationBox.Left, this.LocationBox.Bottom - this.LocationBox.Top);

            // Builds a new box on the same page instead of changing the old one, and always uses
            // an Outline border.
            this.Position = new StatementBox(this.Position.PageNumber, newLocation, ObreLix.Models.Drawing.BorderStyle.Outline);

            this.OriginalPosition = false;
        }
    }
}
