/*
 * Pairs an enum value with a localization key as a Catel model; both are set once in the
 * constructor and read-only from outside.
 */
using Catel.Data;


namespace Valmetra.Photo3DStudio.Localization.Models
{
    public class LocalizedEnumField : ModelBase
    {
        public LocalizedEnumField(System.Enum value, string localizationKey)
        {
            Value = value;
            LocalizationKey = localizationKey;
        }
        public System.Enum Value { get; private set; }


        public string LocalizationKey { get; private set; }
    }
}
