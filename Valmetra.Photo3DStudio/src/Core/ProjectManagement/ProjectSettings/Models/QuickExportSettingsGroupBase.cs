/*
 * Base settings group holding an observable list of export profiles, which AutoSaveSettingsGroup
 * and QuickSaveSettingsGroup inherit without adding members.
 */
using System.Collections.ObjectModel;
using Catel.Data;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public class QuickExportSettingsGroupBase : ProjectSettingsGroupBase
    {
        public ObservableCollection<ExportProfileBase> ExportProfiles
        {
            get { return GetValue<ObservableCollection<ExportProfileBase>>(ExportProfilesProperty); }
            set { SetValue(ExportProfilesProperty, value); }
        }

        public static readonly PropertyData ExportProfilesProperty = RegisterProperty(nameof(ExportProfiles), typeof(ObservableCollection<ExportProfileBase>), null);

        public QuickExportSettingsGroupBase()
        {
            // The list starts empty rather than null, so profiles can be added or enumerated
            // without a null check. ObservableCollection also notifies bound views of each add or
            // remove.
            ExportProfiles = new ObservableCollection<ExportProfileBase>();
        }
    }
}
