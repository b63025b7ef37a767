/*
 * Holds one tickmark drawn for a group of review items: a dotted target box, an optional position
 * box, and stamp text, colour and font. Drawing is delegated entirely to the drawer's
 * DrawGroupedTickmark, which receives the whole object.
 */
using ObreLix.Interfaces;
using System;
using System.Drawing;

namespace ObreLix.Models.Drawing.Shapes
{
    public class StatementGroupedTickmark : IDrawableShape
    {
        public const float LINE_WIDTH = 2f;
        public const float LINE_PADDING = 2f;
        public const float TEXT_PADDING = 2f;
        public bool IsSelected { get; set; }
        public float TextHeight { get; }
        public string Text { get; }
        public Color Color { get; }
        public Font Font { get; }
        public RectangleF LineCoordinates { get; set; }
        public RectangleF TextPositionBox { get; set; }
        public StatementBox Target { get; private set; }
        public StatementBox Position { get; set; }

        public StatementGroupedTickmark(StatementBox target, StatementBox position, Color color, Font font, string text, float textHeight)
        {
            Color = color;
            TextHeight = textHeight;
            Position = position;
            Target = target;
            Font = font;
            Text = text;
        }

        public void Draw(IStatementPageDrawer drawer)
        {
            drawer.DrawGroupedTickmark(this);
        }

        /// <summary>
        /// Requires a position box, which the factory sets only when every grouped item has a
        /// tickmark location. The line coordinates, text box and position box all shift by the same
        /// delta and keep their sizes. Position is rebuilt with an Outline border, and Target does
        /// not move.
        /// </summary>
        public void Move(float deltaX, float deltaY)
        {
            if (Position == null)
            {
                throw new InvalidOperationException("Can not move tickmark with default Position");
            }
            RectangleF locationBox = Position.LocationBox;
            LineCoordinates = new RectangleF(LineCoordinates.Left + deltaX, LineCoordinates.Top + deltaY, LineCoordinates.Width, LineCoordinates.Height);
            TextPositionBox = new RectangleF(TextPositionBox.Left + deltaX, TextPositionBox.Top + deltaY, TextPositionBox.Width, TextPositionBox.Height);
            RectangleF movedLocationBox = new RectangleF(locationBox.Left + deltaX, locationBox.Top + deltaY, locationBox.Width, locationBox.Height);
            Position = new StatementBox(Position.PageNumber, movedLocationBox, BorderStyle.Outline);
        }
    }
}
