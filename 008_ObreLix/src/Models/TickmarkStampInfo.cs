/*
 * Plain data holder pairing a stamp's name and text with a display color and review status.
 */
using System.Drawing;
using QualeZo.Models;

namespace ObreLix.Models
{
    public class TickmarkStampInfo
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Color Color { get; set; }
        public ReviewStatus Status { get; set; }
    }
}
