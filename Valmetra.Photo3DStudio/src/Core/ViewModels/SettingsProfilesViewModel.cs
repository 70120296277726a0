/*
 * Lets the user save the active project's settings as named profile files in a Profiles folder
 * under the application data directory, and apply a stored profile back to that project.
 * UpdateAvailableProfiles rebuilds the name list and a name-to-entry dictionary. It deserializes
 * every file in the folder and keeps only those whose content type matches the active project. It
 * runs at initialization, after each save and whenever another project is activated. "Default" is
 * always listed first and is never read from a file: loading it builds fresh settings, and saving
 * under that name is blocked. Both commands handle failures by logging them and showing an error
 * message instead of throwing.
 */
using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Runtime.Serialization;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Serilog;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    /// <summary>
    /// Settings profiles view-model.
    /// </summary>
    internal class SettingsProfilesViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Subfolder of the application data directory that holds one file per saved profile.
        /// </summary>
        private const string ProfilesDirectoryName = "Profiles";
        /// <summary>
        /// Reserved entry added to the list on every refresh. It has no file behind it.
        /// </summary>
        private const string DefaultProfileName = "Default";

        private readonly IProjectManager _projectManager;
        private readonly ISerializer _serializer;
        private readonly ISerializationConfiguration _serializationConfiguration;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Keyed by profile file name and filled only by UpdateAvailableProfiles with profiles that
        /// match the active project's content type. It is cleared together with
        /// AvailableProfileNames, so the two stay in step apart from the Default entry.
        /// </summary>
        private readonly Dictionary<string, ProjectSettingsProfileEntry> _availableSettingsProfilesDictionary = new Dictionary<string, ProjectSettingsProfileEntry>();
        private readonly IMessageService _messageService;
        private readonly IProjectFactoryService _projectFactoryService;

        public SettingsProfilesViewModel(IProjectManager projectManager, ISerializer serializer,
            ISerializationConfiguration serializationConfiguration, IFileSystem fileSystem,
            IMessageService messageService, ILanguageService languageService, IProjectFactoryService projectFactoryService) : base(languageService)
        {
            _projectManager = projectManager;
            _serializer = serializer;
            _serializationConfiguration = serializationConfiguration;
            _fileSystem = fileSystem;
            _messageService = messageService;
            _projectFactoryService = projectFactoryService;

            AvailableProfileNames = new ObservableCollection<string>();

            SaveProfile = new TaskCommand(ExecuteSaveProfile, CanExecuteSaveProfile);
            LoadProfile = new TaskCommand(ExecuteLoadProfile, CanExecuteLoadProfile);
        }

        #region Properties
        public static readonly PropertyData ActiveProjectProperty = RegisterProperty("ActiveProject", typeof(Project));
        public Project ActiveProject
        {
            get { return GetValue<Project>(ActiveProjectProperty); }
            private set { SetValue(ActiveProjectProperty, value); }
        }
        /// <summary>
        /// Bound name list. After each refresh the first item is always Default.
        /// </summary>
        public ObservableCollection<string> AvailableProfileNames { get; }

        /// <summary>
        /// Holds the chosen or typed profile name. On save it is used as the file name.
        /// </summary>
        public static readonly PropertyData SelectedProfileNameProperty = RegisterProperty("SelectedProfileName", typeof(string)); 
        public string SelectedProfileName
        {
            get { return GetValue<string>(SelectedProfileNameProperty); }
            set { SetValue(SelectedProfileNameProperty, value); }
        }

        public TaskCommand SaveProfile { get; }
        public TaskCommand LoadProfile { get; }
        /// <summary>
        /// The English text is the lookup key passed to the language service. The property is
        /// re-raised when the language changes.
        /// </summary>
        public string LocalizedTooltip =>
            LanguageService.GetString(
                "Settings profile includes parameters related to export, photo shooting, turntable, etc.\nChoose profile name from the list and press \"Load\" button to apply stored settings to the active tab. Loading default profile will reset all settings in the active tab to default.\nIn order to save active tab settings into new profile or existing one, select or enter it's name in the field above and press \"Save\" button. Default profile cannot be overwritten.");
        /// <summary>
        /// Each access builds a new directory object and calls CreateSubdirectory, so the folder is
        /// created on first use. Every read of this property touches the file system.
        /// </summary>
        private IDirectoryInfo ProfilesDirectory => _fileSystem.DirectoryInfo.FromDirectoryName(Catel.IO.Path.GetApplicationDataDirectory())
                .CreateSubdirectory(ProfilesDirectoryName);
        #endregion

        #region Overrides
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);

            // The "as" cast turns any project that is not a Project into null. That disables
            // saving and leaves only Default after a refresh.
            ActiveProject = _projectManager.ActiveProject as Project;

            UpdateAvailableProfiles();

            // The handler is attached after the first refresh, so later activations rebuild the
            // list.
            _projectManager.ProjectActivatedAsync += ProjectManagerOnProjectActivatedAsync;
        }

        protected override async Task CloseAsync()
        {
            await base.CloseAsync().ConfigureAwait(false);

            _projectManager.ProjectActivatedAsync -= ProjectManagerOnProjectActivatedAsync;
        }

        protected override void LanguageServiceOnLanguageUpdated(object sender, EventArgs e)
        {
            base.LanguageServiceOnLanguageUpdated(sender, e);

            RaisePropertyChanged(nameof(LocalizedTooltip));
        }
        #endregion

        /// <summary>
        /// Enabled only for names in the current list. A typed name with no matching file disables
        /// Load, while Default is always loadable.
        /// </summary>
        private bool CanExecuteLoadProfile()
        {
            return AvailableProfileNames.Contains(SelectedProfileName);
        }

        /// <summary>
        /// Requires an active project, a non-blank name and a name other than Default. The
        /// comparison is ordinal, so "Default" is rejected but "default" is accepted.
        /// </summary>
        private bool CanExecuteSaveProfile()
        {
            return ActiveProject != default
                   && !string.IsNullOrWhiteSpace(SelectedProfileName)
                   && SelectedProfileName != DefaultProfileName;
        }

        private async Task ExecuteLoadProfile()
        {
            try
            {
                // Selecting the default name creates fresh settings for the active content type;
                // any other name must be a key loaded by the last refresh, and is read again from
                // its file, so the project never shares the listed profile object.
                ProjectSettingsProfile profile = SelectedProfileName == DefaultProfileName ? _projectFactoryService.CreateDefaultProjectSettingsProfile(ActiveProject.ProjectContent.GetType()) : TryLoadSettingsProfile(_availableSettingsProfilesDictionary[SelectedProfileName].File);

                // Replaces the project's whole settings object instead of merging values into it.
                ActiveProject.Settings = profile;
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to apply settings profile");

                await _messageService.ShowErrorAsync(e).ConfigureAwait(false);
            }
        }

        private async Task ExecuteSaveProfile()
        {
            try
            {
                ProjectSettingsProfile profile = ActiveProject.Settings;
                // The file name is exactly SelectedProfileName, with no extension added. Create
                // replaces an existing file of the same name, so saving under a listed name
                // overwrites that profile.
                using (Stream fileStream = _fileSystem.FileInfo.FromFileName(_fileSystem.Path.Combine(ProfilesDirectory.FullName, SelectedProfileName)).Create())
                {
                    profile.Save(fileStream, _serializer, _serializationConfiguration);
                }

                // Refreshes so a new name appears. The refresh also resets the selection to
                // Default.
                UpdateAvailableProfiles();
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to save profile");

                await _messageService.ShowErrorAsync(e).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Keeps the view in step with project switches. The work is synchronous, so it returns an
        /// already completed task.
        /// </summary>
        private Task ProjectManagerOnProjectActivatedAsync(object sender, ProjectUpdatedEventArgs e)
        {
            ActiveProject = _projectManager.ActiveProject as Project;

            UpdateAvailableProfiles();

            return Task.CompletedTask;
        }

        private void UpdateAvailableProfiles()
        {
            AvailableProfileNames.Clear();
            _availableSettingsProfilesDictionary.Clear();
            AvailableProfileNames.Add(DefaultProfileName);

            foreach (var profileFile in ProfilesDirectory.GetFiles())
            {
                ProjectSettingsProfile profile = TryLoadSettingsProfile(profileFile);

                // Files that cannot be deserialized are skipped. With no active project every file
                // is skipped, so only Default remains.
                if (profile is null || ActiveProject is null)
                    continue;

                // Requires an exact runtime type match between the profile's content type and the
                // active project's content.
                if (profile.ProjectContentType != ActiveProject.ProjectContent.GetType())
                    continue;

                // The list shows the file name, including any extension the file has.
                string profileName = profileFile.Name;
                _availableSettingsProfilesDictionary.Add(profileName, new ProjectSettingsProfileEntry(profile, profileFile));

                AvailableProfileNames.Add(profileName);
            }

            // Every refresh resets the selection to Default, which is always the first item.
            SelectedProfileName = AvailableProfileNames.First();
        }

        /// <summary>
        /// Returns null on any read or deserialization failure and logs the file name, so one bad
        /// file does not stop the listing.
        /// </summary>
        private ProjectSettingsProfile TryLoadSettingsProfile(IFileInfo file)
        {
            try
            {
                using (Stream fileStream = file.OpenRead())
                {
                    return ProjectSettingsProfile.Load(fileStream, _serializer, _serializationConfiguration);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to deserialize settings profile {File}", file.Name);
                return null;
            }
        }
    }

    /// <summary>
    /// Pairs a deserialized profile with the file it came from, so loading can read that file
    /// again. ToString uses the type name when File is null.
    /// </summary>
    internal class ProjectSettingsProfileEntry
    {
        public readonly ProjectSettingsProfile SettingsProfile;

        public readonly IFileInfo File;

        public ProjectSettingsProfileEntry(ProjectSettingsProfile settingsProfile, IFileInfo file)
        {
            SettingsProfile = settingsProfile;
            File = file;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return File?.Name ?? nameof(ProjectSettingsProfileEntry);
        }
    }
}
