/*
 * Builds, for an enum type, a list that pairs each enum value with the localization key from its
 * LocalizedEnumAttribute. The list is kept in a static dictionary, so later calls for the same
 * type return the same list instance. A failure while building is logged, shown to the user
 * through a message service resolved from the default dependency resolver, and then rethrown to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.IoC;
using Catel.Services;
using Valmetra.Photo3DStudio.Common.Localization;
using Valmetra.Photo3DStudio.Localization.Models;
using Serilog;

namespace Valmetra.Photo3DStudio.Services.Localization
{
    public static class EnumLocalization
    {
        /// <summary>
        /// Keyed by enum type. An entry is added once, after its list has been built in full, and
        /// is never removed.
        /// </summary>
        private static readonly Dictionary<Type, IReadOnlyCollection<LocalizedEnumField>> CachedEnumFields = new Dictionary<Type, IReadOnlyCollection<LocalizedEnumField>>();

        public static IReadOnlyCollection<LocalizedEnumField> GetLocalizedEnumFields(Type enumType)
        {
            try
            {
                if (CachedEnumFields.TryGetValue(enumType, out var result))
                {
                    return result;
                }

                var localizedEnumValues = new List<LocalizedEnumField>();

                // Enum.GetValues yields the values in ascending order of their underlying numbers,
                // and the list keeps that order.
                foreach (Enum enumValue in Enum.GetValues(enumType))
                {
                    // Reads the attribute from the field named by the value. If a member has no
                    // LocalizedEnumAttribute, First throws, and the catch below reports that
                    // exception.
                    var localizedEnumAttribute = enumType.GetMember(enumValue.ToString())
                        .Single()
                        .GetCustomAttributes(typeof(LocalizedEnumAttribute), false)
                        .OfType<LocalizedEnumAttribute>()
                        .First();

                    var localizedEnumField = new LocalizedEnumField(enumValue, localizedEnumAttribute.LocalizationKey);

                    localizedEnumValues.Add(localizedEnumField);
                }

                // The entry is added only after the loop has finished, so a failed build leaves
                // nothing cached and the next call tries again.
                CachedEnumFields.Add(enumType, localizedEnumValues);

                return localizedEnumValues;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to get localized enum values for type {Type}", enumType);

                var messageService = DependencyResolverManager.Default.DefaultDependencyResolver.Resolve<IMessageService>();

                // The error dialog is awaited synchronously, and the exception is rethrown only
                // after that.
                messageService.ShowErrorAsync($"Error occured during localized enum fields construction for type {enumType}", "").GetAwaiter().GetResult();

                throw;
            }
        }
    }
}
