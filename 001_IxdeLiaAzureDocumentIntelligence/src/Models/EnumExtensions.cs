using System;
using System.Linq;
using System.Reflection;

namespace IxdeLia.AzureDocumentIntelligence.Models
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// Needs a StringValue attribute on the member; without one it throws ArgumentException.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var attr = value
                .GetType()
                .GetRuntimeField(value.ToString())
                .GetCustomAttributes(typeof(StringValueAttribute), false)
                .FirstOrDefault() as StringValueAttribute;
            return attr?.Value ?? throw new ArgumentException($"{value} has no model id.", nameof(value));
        }
    }
}
