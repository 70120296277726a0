using System;
using System.Collections.ObjectModel;
using Catel.Data;
using Catel.Runtime.Serialization;
using System.Linq;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Models
{
    /// <summary>
    /// NOTE: Catel.Fody has been added to the project to provide automatic PropertyChanged supports
    /// </summary>
    public class ProjectSettingsProfile : SavableModelBase<ProjectSettingsProfile>
    {
        /// <summary>
        /// The Type object is kept out of serialization; ProjectContentTypeString carries it as a
        /// full name instead.
        /// </summary>
        public static readonly PropertyData ProjectContentTypeProperty = RegisterProperty(nameof(ProjectContentType), typeof(Type), null);
        public static readonly PropertyData SettingsGroupsProperty = RegisterProperty(nameof(SettingsGroups), typeof(ObservableCollection<ProjectSettingsGroupBase>), null);
        public static readonly PropertyData ExportProfilesProperty = RegisterProperty(nameof(ExportProfiles), typeof(ObservableCollection<ExportProfileBase>), null);

        /// <summary>
        /// Gets or sets the project type.
        /// </summary>
        [ExcludeFromSerialization]
        public Type ProjectContentType
        {
            get
            {
                return GetValue<Type>(ProjectContentTypeProperty);
            }
            set
            {
                SetValue(ProjectContentTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the project type as string (and with that the real type).
        /// </summary>
        [IncludeInSerialization]
        public string ProjectContentTypeString
        {
            // FullName has no assembly qualification, so on load Type.GetType resolves it only
            // from the calling assembly or mscorlib.
            get => ProjectContentType?.FullName;
            set
            {
                // Blank input leaves the current type unchanged rather than clearing it.
                if (String.IsNullOrWhiteSpace(value))
                    return;

                // An unresolvable name makes Type.GetType return null, which silently sets
                // ProjectContentType to null.
                ProjectContentType = Type.GetType(value);
            }
        }

        /// <summary>
        /// Gets or sets the project settings groups.
        /// </summary>
        public ObservableCollection<ProjectSettingsGroupBase> SettingsGroups
        {
            get { return GetValue<ObservableCollection<ProjectSettingsGroupBase>>(SettingsGroupsProperty); }
            set { SetValue(SettingsGroupsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the project export profiles.
        /// </summary>
        public ObservableCollection<ExportProfileBase> ExportProfiles
        {
            get { return GetValue<ObservableCollection<ExportProfileBase>>(ExportProfilesProperty); }
            set { SetValue(ExportProfilesProperty, value); }
        }

        /// <summary>
        /// Gets a specific settings group.
        /// </summary>
        /// <typeparam name="TSettingsGroup">The type of the settings group.</typeparam>
        /// <returns></returns>
        public TSettingsGroup GetSettingsGroup<TSettingsGroup>() where TSettingsGroup : ProjectSettingsGroupBase
        {
            // Returns the first group of the requested type, including derived types. First throws
            // if no such group exists, and this throws if SettingsGroups is null.
            return (TSettingsGroup) SettingsGroups.First(sg => sg is TSettingsGroup);
        }
    }
}
