using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace QualeZo.Utils
{
    public static class EnumHelpers
    {
        /// <summary>
        /// Creates a Dictionary mapping all the descriptions of an Enum to the respective values of the Enum.
        /// </summary>
        /// <typeparam name="T"> The enum type. </typeparam>
        /// <returns> The reverse mapping of the description attributes on Enum values to the enum values. </returns>
        public static Dictionary<string, T> GetDescriptionToEnumMapping<T>() where T : System.Enum
        {
            T[] enumValues = (T[])Enum.GetValues(typeof(T));

            // Two values that share a description make ToDictionary throw.
            return enumValues.ToDictionary(value => value.GetDescription(), value => value);
        }

        /// <summary>
        /// Returns the enum value corresponding to the given description, or throws an ArgumentException if no such value is found.
        /// </summary>
        /// <param name="description"> The description to look for.</param>
        /// <typeparam name="T"> The enum type. </typeparam>
        /// <returns> The inverse of the description function.</returns>
        public static T? GetEnumValueFromDescription<T>(string description) where T : System.Enum
        {
            Type enumType = typeof(T);
            foreach (FieldInfo field in enumType.GetFields())
            {
                DescriptionAttribute? attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                // Descriptions are matched ignoring case. Values without a Description attribute
                // are never matched.
                if (attribute != null && attribute.Description.Equals(description, StringComparison.OrdinalIgnoreCase))
                {
                    return (T?)field.GetValue(null);
                }
            }

            throw new ArgumentException($"No enum value found with description '{description}' in {enumType.Name}");
        }

        public static string GetDescriptionFromString<T>(string enumString) where T : struct, System.Enum
        {
            if (Enum.TryParse(enumString, out T enumResult))
            {
                return enumResult.GetDescription();
            }
            // Text that does not parse as a value of the enum is returned unchanged.
            return enumString;
        }
    }
}
