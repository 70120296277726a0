/*
 * Integration tests that drive the started program through its service container. One test checks
 * the start-up state left by the shared fixture. Others create and close projects through
 * application commands, and round-trip settings through the settings window and through settings
 * profiles. All tests share one StartFixture and the static ProgramHost, so open projects and
 * configuration carry over from test to test, and the photo-set projects a test creates are closed
 * in finally blocks. ExecuteAsync makes sure a command exists, builds its container, runs the
 * command, unregisters it and returns the active project.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Catel.Configuration;
using Catel.MVVM;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Activation.ViewModels;
using Valmetra.Photo3DStudio.Configuration.ViewModels;
using Valmetra.Photo3DStudio.Core.Commands;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Core.ViewModels;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Start
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, which these tests need because
    /// they change shared program state.
    /// </summary>
    [Collection("Program")]
    public sealed class StartTests : IClassFixture<StartFixture>
    {
        /// <summary>
        /// One fixture instance serves every test in the class; it supplies the start-up error, the
        /// opened video project, the dialog record and object creation.
        /// </summary>
        private readonly StartFixture _start;

        public StartTests(StartFixture start)
        {
            _start = start;
        }

        [Fact]
        public void StartWithAVideoProjectOpenAndWithoutLicenceAsksForActivationAfterMigrations()
        {
            // The start is expected to end with a dialog request rather than complete, yet the
            // video project must already be open and the activation wizard must be the last dialog
            // shown.
            Assert.IsType<DialogRequestedException>(_start.StartError);
            Assert.Contains(_start.VideoProject, ProgramHost.Resolve<IProjectManager>().Projects);
            Assert.Equal(typeof(ActivationWizardViewModel), _start.Dialogs.LastDialog);
            var configuration = ProgramHost.Resolve<IConfigurationService>();
            // These values show that the configuration migrations ran before start-up stopped at
            // the activation dialog.
            Assert.Equal(0.0, configuration.GetRoamingValue<double>("Filters.WatermarkPositionLeft"));
            Assert.Equal(typeof(SettingsViewModel).Assembly.GetName().Version.ToString(), configuration.GetRoamingValue<string>("SolutionVersion"));
        }

        [Fact]
        public async Task NewPhotoSetNewVideoAndCloseActOnTheOpenProjectsAndTheirFolders()
        {
            var projectManager = ProgramHost.Resolve<IProjectManager>();
            var locations = ProgramHost.Resolve<IProjectsLocationProviderService>();
            var projectManagement = ProgramHost.Resolve<IApplicationConfigurationProviderService>().Configuration.ProjectManagement;

            // With copying on, a new empty project takes its settings from the active one, so copy
            // inherits the 0.37 set on original.
            projectManagement.WillCopySettingsWhenCreatingEmptyProject = true;
            var original = await ExecuteAsync<ApplicationNewPhotoSetProjectCommandContainer>(Commands.Application.NewPhotoSetProject);
            original.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed = 0.37;
            var copy = await ExecuteAsync<ApplicationNewPhotoSetProjectCommandContainer>(Commands.Application.NewPhotoSetProject);
            // Turning copying off again before fresh is created means fresh gets default settings;
            // the check below assumes the default is not 0.37.
            projectManagement.WillCopySettingsWhenCreatingEmptyProject = false;
            var fresh = await ExecuteAsync<ApplicationNewPhotoSetProjectCommandContainer>(Commands.Application.NewPhotoSetProject);
            var video = await ExecuteAsync<ApplicationNewVideoProjectCommandContainer>(Commands.Application.NewVideoProject);
            try
            {
                Assert.Equal(0.37, copy.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed);
                Assert.NotEqual(0.37, fresh.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed);
                Assert.IsType<Video>(video.ProjectContent);
                Assert.All(new[] { original, copy, fresh, video }, project =>
                {
                    Assert.Contains(project, projectManager.Projects);
                    // Each new project must have its config file on disk at its location.
                    Assert.True(locations.GetProjectConfigFile(project.Location).Exists);
                });

                // The video project is passed as the parameter, so the close command acts on it
                // rather than on whichever project is active.
                await ExecuteAsync<ApplicationCloseProjectCommandContainer>(Commands.Application.CloseProject, video);

                Assert.DoesNotContain(video, projectManager.Projects);
                Assert.NotSame(video, projectManager.ActiveProject);
                // The data directory can be removed after the command returns, so this polls up to
                // 50 times at 100 ms, about 5 seconds, before asserting.
                for (var i = 0; i < 50 && locations.GetProjectDataDirectory(video.Location).Exists; i++)
                {
                    await Task.Delay(100);
                }

                Assert.False(locations.GetProjectDataDirectory(video.Location).Exists);
            }
            finally
            {
                // Only projects still open are closed; video was closed in the try block and is
                // not in this list.
                foreach (var project in new[] { original, copy, fresh }.Where(projectManager.Projects.Contains))
                {
                    await projectManager.CloseAsync(project);
                }
            }
        }

        [Fact]
        public async Task SettingsWindowSavesWhatANewOneReads()
        {
            var settings = _start.Create<SettingsViewModel>();
            await settings.InitializeViewModelAsync();
            settings.RD300IpEndPointOctet1 = 127;
            settings.RD300IpEndPointOctet2 = 0;
            settings.RD300IpEndPointOctet3 = 0;
            settings.RD300IpEndPointOctet4 = 1;
            settings.RD300IpEndPointPort = 5020;
            settings.SelectedLanguage = settings.AvailableLanguages.Last();
            Assert.True(await settings.SaveViewModelAsync());

            // A new configuration service reads the settings file afresh.
            var reread = _start.Create<SettingsViewModel>(new ApplicationConfigurationProviderService(new ConfigurationService()));
            await reread.InitializeViewModelAsync();

            Assert.Equal("127.0.0.1", reread.Configuration.Turntable.RD300Ip);
            Assert.Equal(5020, reread.RD300IpEndPointPort);
            // Comparing CultureInfo keeps the check independent of whether the two view models
            // share the same language object.
            Assert.Equal(settings.AvailableLanguages.Last().CultureInfo, reread.SelectedLanguage.CultureInfo);
        }

        [Fact]
        public async Task SavedSettingsProfileLoadsBackIntoTheActiveProjectAsSaved()
        {
            var project = await ExecuteAsync<ApplicationNewPhotoSetProjectCommandContainer>(Commands.Application.NewPhotoSetProject);
            var profiles = _start.Create<SettingsProfilesViewModel>();
            await profiles.InitializeViewModelAsync();
            try
            {
                project.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed = 0.61;
                profiles.SelectedProfileName = "Fast turntable";
                // Saves the current speed of 0.61 under the profile name; the value is then
                // changed to 0.2 so that the load has something to restore.
                await profiles.SaveProfile.ExecuteAsync(null);
                project.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed = 0.2;
                profiles.SelectedProfileName = "Fast turntable";
                await profiles.LoadProfile.ExecuteAsync(null);
                Assert.Equal(0.61, project.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed);

                // An edit after loading leaves the saved profile as it was.
                project.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed = 0.3;
                // The profile name is still selected, so this loads the same profile again and
                // must bring back 0.61, not 0.3.
                await profiles.LoadProfile.ExecuteAsync(null);
                Assert.Equal(0.61, project.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed);
            }
            finally
            {
                await ProgramHost.Resolve<IProjectManager>().CloseAsync(project);
                // The saved profile is a file named after the profile in the Profiles folder under
                // application data; deleting it keeps later runs from finding it.
                File.Delete(Path.Combine(Catel.IO.Path.GetApplicationDataDirectory(), "Profiles", "Fast turntable"));
            }
        }

        /// <summary>
        /// Runs the named command through the container the command manager would create for it;
        /// returns the active project afterwards.
        /// </summary>
        private async Task<Project> ExecuteAsync<TContainer>(string commandName, Project parameter = null)
        {
            var commandManager = ProgramHost.Resolve<ICommandManager>();
            // The command is created only the first time, since tests run the same named command
            // several times.
            if (!commandManager.IsCommandCreated(commandName))
            {
                commandManager.CreateCommand(commandName);
            }

            var container = _start.Create<TContainer>();
            // Containers are typed either on object or on Project; the matching Command is taken,
            // and any other container type throws.
            var command = container switch
            {
                CommandContainerBase<object> c => c.Command,
                CommandContainerBase<Project> c => c.Command,
                _ => throw new InvalidOperationException(),
            };
            // The command is cast to its own parameter type before it runs; parameter is null when
            // the caller passes none.
            await (command is TaskCommand<Project> withProject ? withProject.ExecuteAsync(parameter) : ((TaskCommand<object>)command).ExecuteAsync(parameter));
            // Detaching this container's command from the name stops it from staying attached when
            // the next call builds a new container.
            commandManager.UnregisterCommand(commandName, command);
            // The new-project tests get their project back through this value, so they rely on the
            // created project becoming the active one.
            return (Project)ProgramHost.Resolve<IProjectManager>().ActiveProject;
        }
    }
}
