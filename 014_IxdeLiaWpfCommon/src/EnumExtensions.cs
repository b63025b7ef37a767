/*
 * Reads the Description attribute on an enum member's field by reflection and returns its text, or
 * the member's name when the member has none.
 */
using System;
using System.ComponentModel;

namespace IxdeLia.Wpf.Common
{
    public static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum value)
        {
            var attribute = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attribute != null && attribute.Length > 0)
            {
                return attribute[0].Description;
            }
            return value.ToString();
        }
    }
}
