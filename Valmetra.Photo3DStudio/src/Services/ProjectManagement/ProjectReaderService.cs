/*
 * Loads a project from the config file that the location provider resolves for its location. It
 * then rebuilds the settings on top of a newly created default profile, so settings groups missing
 * from the file get default values. A loaded group replaces the default group of the same runtime
 * type at the same position. Loaded export profiles replace the defaults as a whole, and the
 * content type comes from the file. The read runs synchronously and returns an already completed
 * task.
 */
using System.Linq;
using System.Threading.Tasks;
using FluentAssertions;
using Catel.Runtime.Serialization;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    internal class ProjectReaderService : ProjectReaderBase
    {
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;

        private readonly ISerializer _serializer;

        private readonly ISerializationConfiguration _serializationConfiguration;

        private readonly IProjectFactoryService _projectFactoryService;

        public ProjectReaderService(IProjectsLocationProviderService projectsLocationProviderService, ISerializer serializer, ISerializationConfiguration serializationConfiguration, IProjectFactoryService projectFactoryService)
        {
            _projectsLocationProviderService = projectsLocationProviderService;
            _serializer = serializer;
            _serializationConfiguration = serializationConfiguration;
            _projectFactoryService = projectFactoryService;
        }

        protected override Task<IProject> ReadFromLocationAsync(string location)
        {
            var configurationFile = _projectsLocationProviderService.GetProjectConfigFile(location);

            // Throws when the file is missing. Normally the validator's
            // CanStartLoadingProjectAsync has already refused to load in that case.
            configurationFile.Exists.Should().BeTrue("Config file existence should be ensured by project validator");

            using var stream = configurationFile.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read);

            // The stream stays open until the method returns, because it is declared with using.
            var project = Project.Load(stream, _serializer, _serializationConfiguration);

            /*
             * We want to provide default settings if Project file does not contain necessary values.
             * E.g. with new version of application we want to add more settings. In such situation we will generate default settings
             * and will override those where data was deserialized
             */
            var defaultSettings = _projectFactoryService.CreateDefaultProjectSettingsProfile(typeof(PhotoSet));

            var settings = project.Settings;

            // The content type read from the file overrides the default one.
            defaultSettings.ProjectContentType = settings.ProjectContentType;

            // When the file has no settings groups, all default groups are kept.
            if (settings.SettingsGroups is not null)
            {
                // ToArray takes a snapshot because the list is changed inside the loop. A loaded
                // group with no default group of the same type is dropped. SingleOrDefault throws
                // if the file holds two groups of the same type.
                foreach (var settingsGroup in defaultSettings.SettingsGroups.ToArray())
                {
                    var loadedSettingsGroup = settings.SettingsGroups.SingleOrDefault(sg => sg.GetType() == settingsGroup.GetType());

                    if (loadedSettingsGroup is not null)
                    {
                        // Removing and then inserting at the same index keeps the defaults' order.
                        // For example, a default group at index 2 is replaced by the loaded group
                        // at index 2.
                        var index = defaultSettings.SettingsGroups.IndexOf(settingsGroup);

                        defaultSettings.SettingsGroups.RemoveAt(index);

                        defaultSettings.SettingsGroups.Insert(index, loadedSettingsGroup);
                    }
                }
            }

            if (settings.ExportProfiles is not null)
            {
                // The whole collection is replaced; no merge is done with the default export
                // profiles.
                defaultSettings.ExportProfiles = settings.ExportProfiles;
            }

            // The merged profile replaces the deserialized settings on the returned project.
            project.Settings = defaultSettings;

            return Task.FromResult((IProject)project);
        }
    }
}
