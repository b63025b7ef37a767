using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using IxdeLia.CommonControls.Properties;
using IxdeLia.Domain.Enums;

namespace IxdeLia.CommonControls.Converters
{
    /// <summary>
    /// Converts an <see cref="Enum"/> into a <see cref="string"/>.
    /// This converter is optimized to deal with Enums with translation.
    /// All the translation are stored in <see cref="EnumResourcePairs"/>
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(string))]
    public class EnumToTextConverter : MarkupExtension, IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-enum value gives null rather than text.
            if (!(value is Enum convertedValue))
            {
                return null;
            }

            // Enums with no stored pair fall back to their member name, for example a value named
            // Foo shows as "Foo".
            return EnumResourcePairs.TryGetValue(convertedValue, out string text)
                ? text
                : convertedValue.ToString();
        }

        /// <summary>
        /// Binding.DoNothing leaves the source untouched, so the converter works in one direction
        /// only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        /// <summary>
        /// This replaces any text already stored for the value. The dictionary is static and
        /// unsynchronized, so registrations affect every converter instance and should be made from
        /// one thread.
        /// </summary>
        public static void AddEnumResourcePair(System.Enum enumValue, string text)
        {
            EnumResourcePairs[enumValue] = text;
        }

        #endregion /Public Methods/

        #region Private Fields

        /// <summary>
        /// Stores <see cref="Enum"/> as key and <see cref="string"/> - line from a resource file as value,
        /// containing translation for the corresponding <see cref="Enum"/>
        /// Dictionary of [<see cref="Enum"/>] - [<see cref="string"/>]
        /// </summary>
        private static readonly Dictionary<Enum, string> EnumResourcePairs = new Dictionary<Enum, string>
        {
            { RetentionType.NotSet, Resources.Enum_RetentionType_NotSet },
            { RetentionType.Unknown, Resources.Enum_RetentionType_Unknown },
            { RetentionType.Permanent, Resources.Enum_RetentionType_Permanent },
            { RetentionType.Temporary, Resources.Enum_RetentionType_Temporary },
            { RetentionType.Mixed, Resources.Enum_RetentionType_Mixed }
        };

        #endregion

        /// <summary>
        /// The converter returns itself, so it can be used inline in markup without declaring a
        /// resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
