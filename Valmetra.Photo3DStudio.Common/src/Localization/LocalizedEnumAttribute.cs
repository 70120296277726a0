using System;

namespace Valmetra.Photo3DStudio.Common.Localization
{
    /// <summary>
    /// Names the localization key of an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LocalizedEnumAttribute : Attribute
    {
        public LocalizedEnumAttribute(string localizationKey)
        {
            LocalizationKey = localizationKey;
        }

        public string LocalizationKey { get; }
    }
}
