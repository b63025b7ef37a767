using System;

namespace QualeZo
{
    using System.ComponentModel;
    using System.Linq;

    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the enum variable description by using DescriptionAttribute
        /// </summary>
        /// <param name="value">Enum which have description attribute</param>
        /// <returns>Return description form attribute</returns>
        public static string GetDescription(this Enum value)
        {
            // Falls back to the enum's name when there is no DescriptionAttribute. GetField
            // returns null for values that are not a single named member, such as combined flags,
            // which makes this throw.
            if (!(value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes)) return value.ToString();

            if (!attributes.Any()) return value.ToString();

            return attributes.First().Description;
        }
    }
}
