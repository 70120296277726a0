/*
 * Walks the Catel properties of the concrete type. A property holding a nested group recurses into
 * that group, and a plain property is loaded or saved under its own key. Saving passes the value
 * to the roaming configuration. Loading reads the stored value as a string and converts it with
 * the property type's converter. Subclasses can override how a single property is loaded or saved.
 */
using System.ComponentModel;
using Catel.Configuration;
using Catel.Data;

namespace Valmetra.Photo3DStudio.Configuration.Models
{
    /// <summary>
    /// A group of settings kept in the configuration service, each under the key
    /// "&lt;group&gt;.&lt;property&gt;", where the group is the class name without its "Configuration"
    /// suffix (e.g. "Performance.MaxDegreeOfParallelism"). Properties that are groups themselves
    /// load and save their own properties.
    /// </summary>
    public abstract class ConfigurationGroupBase : ModelBase
    {
        /// <summary>
        /// Removed from the end of the class name to form the key prefix: ExportConfiguration gives
        /// Export, and a class named just Configuration gives an empty prefix and keys such as
        /// ".Path".
        /// </summary>
        private const string GroupClassSuffix = "Configuration";

        public void LoadFromStorage(IConfigurationService configurationService)
        {
            foreach (var propertyData in GetConfigurationProperties())
            {
                // Tested on the value rather than the declared type, so a group held in a property
                // declared as object still recurses.
                if (GetValue(propertyData) is ConfigurationGroupBase group)
                {
                    group.LoadFromStorage(configurationService);
                }
                else if (!typeof(ConfigurationGroupBase).IsAssignableFrom(propertyData.Type))
                {
                    // Reached only for types that are not groups; a group-typed property whose
                    // value is null passes both branches and is neither loaded nor saved.
                    LoadPropertyFromStorage(configurationService, GetConfigurationKey(propertyData), propertyData);
                }
            }
        }

        public void SaveToStorage(IConfigurationService configurationService)
        {
            foreach (var propertyData in GetConfigurationProperties())
            {
                if (GetValue(propertyData) is ConfigurationGroupBase group)
                {
                    group.SaveToStorage(configurationService);
                }
                else if (!typeof(ConfigurationGroupBase).IsAssignableFrom(propertyData.Type))
                {
                    SavePropertyToStorage(configurationService, GetConfigurationKey(propertyData), propertyData);
                }
            }
        }

        /// <summary>
        /// Reads the stored text of the property; with nothing stored the property keeps its default.
        /// </summary>
        protected virtual void LoadPropertyFromStorage(IConfigurationService configurationService, string configurationKey, PropertyData propertyData)
        {
            // The null default tells "nothing stored" apart from any stored text.
            var storedValue = configurationService.GetRoamingValue<string>(configurationKey, null);
            if (storedValue != null)
            {
                // Converted with invariant culture, so "0.5" reads as 0.5 whatever the user's
                // locale; text the converter rejects throws here and stops the loading of the
                // remaining properties.
                SetValue(propertyData, TypeDescriptor.GetConverter(propertyData.Type).ConvertFromInvariantString(storedValue));
            }
        }

        protected virtual void SavePropertyToStorage(IConfigurationService configurationService, string configurationKey, PropertyData propertyData)
        {
            // Whatever the service stores for this value must be readable by the converter in
            // LoadPropertyFromStorage.
            configurationService.SetRoamingValue(configurationKey, GetValue(propertyData));
        }

        /// <summary>
        /// Catel's registered properties of the runtime type, so properties declared in a subclass
        /// are included.
        /// </summary>
        private System.Collections.Generic.IEnumerable<PropertyData> GetConfigurationProperties() =>
            PropertyDataManager.Default.GetCatelTypeInfo(GetType()).GetCatelProperties().Values;

        private string GetConfigurationKey(PropertyData propertyData)
        {
            var groupName = GetType().Name;
            // Example: ExportConfiguration with property Path gives the key "Export.Path".
            if (groupName.EndsWith(GroupClassSuffix))
            {
                groupName = groupName.Substring(0, groupName.Length - GroupClassSuffix.Length);
            }

            return $"{groupName}.{propertyData.Name}";
        }
    }
}
