/*
 * XAML markup extension that supplies the localized field list for a given enum type, taken from
 * EnumLocalization's cache.
 */
using System;
using System.Windows.Markup;

namespace Valmetra.Photo3DStudio.Services.Localization
{
    public sealed class LocalizedEnumExtension : MarkupExtension
    {
        public LocalizedEnumExtension(Type type)
        {
            // The enum check runs only in the constructor, and the public Type setter accepts any
            // type.
            if (!type.IsEnum)
            {
                throw new ArgumentException("Parameter type should be enum type");
            }

            Type = type;
        }

        public Type Type { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return EnumLocalization.GetLocalizedEnumFields(Type);
        }
    }
}
