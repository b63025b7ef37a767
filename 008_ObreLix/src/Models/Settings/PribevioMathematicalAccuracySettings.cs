/*
 * Exposes mathematical-accuracy tuning values as settable properties. Each starts from the
 * matching Default value inherited from the base settings type and carries DataAnnotations bounds.
 */
using QualeZo.Models;
using System.ComponentModel.DataAnnotations;

namespace ObreLix.Models.Settings
{
    public class PribevioMathematicalAccuracySettings : MathematicalAccuracySettings
    {
        /// <summary>
        /// Range and Required apply only when a validator checks the object; assigning an
        /// out-of-range value to the property itself is not blocked.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int JumpSumYAllowance { get; set; } = DefaultJumpSumYAllowance;

        [Range(0, 2)]
        public decimal MaxDeviation { get; set; } = DefaultMaxDeviation;

        /// <summary>
        /// Needs at least two components, while the extrapolation and definite-sum minimums below
        /// accept one.
        /// </summary>
        [Range(2, int.MaxValue)]
        public int MinNumberOfComponents { get; set; } = DefaultMinNumberOfComponents;

        [Range(1, int.MaxValue)]
        public int MinNumberOfComponentsForExtrapolation { get; set; } = DefaultMinNumberOfComponentsForExtrapolation;

        [Range(1, int.MaxValue)]
        public int MinNumberOfPartsForDefiniteSum { get; set; } = DefaultMinNumberOfPartsForDefiniteSum;

        /// <summary>
        /// The float bounds select the double overload of RangeAttribute, so any value from zero
        /// upward passes.
        /// </summary>
        [Range(0, float.MaxValue)]
        public float MaxDeviationForSensibleSum { get; set; } = DefaultMaxDeviationForSensibleSum;

        [Range(0, float.MaxValue)]
        public float MinSensibleExtrapolationRatio { get; set; } = DefaultMinSensibleExtrapolationRatio;

        [Range(2, int.MaxValue)]
        public int MinAmountsInRow { get; set; } = DefaultMinAmountsInRow;

        [Required]
        public bool FilterTrailingZeros { get; set; } = DefaultFilterTrailingZeros;

        [Required]
        public bool HorizontalTotalCannotOverlapVerticalTotals { get; set; } = DefaultHorizontalTotalCannotOverlapVerticalTotals;
    }
}
