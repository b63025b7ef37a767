/*
 * Holds five floats, set together by the constructor: the legend's width, height and x position,
 * plus the LongestTickmark and LongestTickmarkHeight values. Being a struct, every assignment
 * copies all five.
 */
namespace ObreLix.Services.Export
{
    public struct LegendDimensions
    {
        public float LegendWidth { get; set; }
        public float LegendHeight { get; set; }
        public float LegendXPosition { get; set; }

        public float LongestTickmark { get; set; }

        public float LongestTickmarkHeight { get; set; }

        public LegendDimensions(float _legendWidth, float _legendHeight, float _legendXPosition, float _longestTickmark, float _longestTickmarkHeight)
        {
            LegendWidth = _legendWidth;
            LegendHeight = _legendHeight;
            LegendXPosition = _legendXPosition;
            LongestTickmark = _longestTickmark;
            LongestTickmarkHeight = _longestTickmarkHeight;
        }
    }
}
