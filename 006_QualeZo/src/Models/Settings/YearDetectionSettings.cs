/*
 * Year-detection options: two flags that are off by default, plus two coefficients and a minimum
 * threshold that are 0.0 until set.
 */
namespace QualeZo.Models.Settings
{
    public class YearDetectionSettings
    {
        public bool MatchDifferentScaleNumbers { get; set; } = false;
        public bool UseScoreBasedYearDetector { get; set; } = false;
        public double FoundInDocumentNameCoefficient { get; set; }
        public double FoundOnFirstPageCoefficient { get; set; }
        public double MinimumThreshold { get; set; }
    }
}
