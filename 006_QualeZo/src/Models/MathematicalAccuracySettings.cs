/*
 * Holds the tuning thresholds for the math accuracy checks, each paired with a static Default
 * property. New instances start at those defaults, and the static getters keep them at hand after
 * instance values change, for comparison or reset.
 */
namespace QualeZo.Models
{
    public class MathematicalAccuracySettings
    {
        /// <summary>
        /// Each Default property is a getter that returns a constant, so the defaults cannot be
        /// changed at run time.
        /// </summary>
        public static int DefaultJumpSumYAllowance
        {
            get => 24;
        }
        public int JumpSumYAllowance { get; set; } = DefaultJumpSumYAllowance;

        public static decimal DefaultMaxDeviation
        {
            get => 1M;
        }
        /// <summary>
        /// MaxDeviation is a decimal, while the sensible-sum and extrapolation thresholds below are
        /// floats.
        /// </summary>
        public decimal MaxDeviation { get; set; } = DefaultMaxDeviation;

        public static int DefaultMinNumberOfComponents
        {
            get => 2;
        }
        public int MinNumberOfComponents { get; set; } = DefaultMinNumberOfComponents;

        public static int DefaultMinNumberOfComponentsForExtrapolation
        {
            get => 1;
        }
        public int MinNumberOfComponentsForExtrapolation { get; set; } = DefaultMinNumberOfComponentsForExtrapolation;

        public static int DefaultMinNumberOfPartsForDefiniteSum
        {
            get => 5;
        }
        public int MinNumberOfPartsForDefiniteSum { get; set; } = DefaultMinNumberOfPartsForDefiniteSum;


        public static float DefaultMaxDeviationForSensibleSum
        {
            get => 0.03f;
        }
        public float MaxDeviationForSensibleSum { get; set; } = DefaultMaxDeviationForSensibleSum;

        public static float DefaultMinSensibleExtrapolationRatio
        {
            get => 0.3f;
        }
        public float MinSensibleExtrapolationRatio { get; set; } = DefaultMinSensibleExtrapolationRatio;

        public static int DefaultMinAmountsInRow
        {
            get => 3;
        }
        public int MinAmountsInRow { get; set; } = DefaultMinAmountsInRow;

        /// <summary>
        /// Both boolean checks are on by default.
        /// </summary>
        public static bool DefaultFilterTrailingZeros
        {
            get => true;
        }
        public bool FilterTrailingZeros { get; set; } = DefaultFilterTrailingZeros;

        public static bool DefaultHorizontalTotalCannotOverlapVerticalTotals
        {
            get => true;
        }
        public bool HorizontalTotalCannotOverlapVerticalTotals { get; set; } = DefaultHorizontalTotalCannotOverlapVerticalTotals;
    }
}
