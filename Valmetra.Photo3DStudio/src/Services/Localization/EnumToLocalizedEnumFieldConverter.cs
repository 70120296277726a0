/*
 * Value converter that turns an enum value into its LocalizedEnumField from EnumLocalization's
 * cached list for that type, and turns a field back into its enum value. Input that is not an enum
 * converts to null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Valmetra.Photo3DStudio.Localization.Models;

namespace Valmetra.Photo3DStudio.Services.Localization
{
    [ValueConversion(typeof(Enum), typeof(LocalizedEnumField))]
    public sealed class EnumToLocalizedEnumFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Enum)
            {
                return null;
            }

            var localizedEnumValues = EnumLocalization.GetLocalizedEnumFields(value.GetType());

            // Equals compares the boxed enum values. A value with no matching field, such as an
            // undefined number cast to the enum, makes First throw.
            return localizedEnumValues.First(lef => Equals(lef.Value, value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var localizedEnumField = value as LocalizedEnumField;

            // Any input that is not a LocalizedEnumField converts back to null.
            return localizedEnumField?.Value;
        }
    }
}
