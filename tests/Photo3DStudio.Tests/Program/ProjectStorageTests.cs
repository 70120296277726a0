/*
 * Tests the project storage path of the shared program host end to end on disk. New photo set
 * projects from the factory service are saved, closed and loaded back through the shared Orc
 * project manager; the save point service writes them all at once; and the migrations service
 * rewrites them when the stored solution version is older. A fourth test changes application
 * settings, saves them and reads them back through a fresh configuration provider. Tests that
 * create projects close them and delete their data directories in finally blocks through
 * CloseAndDelete, so later tests in the collection do not find them.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Catel.Configuration;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Program
{
    [Collection("Program")]
    public class ProjectStorageTests
    {
        /// <summary>
        /// Resolved from ServiceLocator.Default on each access, which is the locator that
        /// ProgramHost fills in its static constructor.
        /// </summary>
        private static IProjectManager ProjectManager => ProgramHost.Resolve<IProjectManager>();

        [Fact]
        public async Task NewPhotoSetProjectIsWrittenAndReadBackWithItsSettingsAndExportProfiles()
        {
            var project = await ProgramHost.Resolve<IProjectFactoryService>().InitializeNewEmptyPhotoSetProjectAsync("Storage");
            try
            {
                // A distinctive value that the assertion after reloading looks for.
                project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>().FirstPhotoPositionDegrees = 33;
                project.Settings.ExportProfiles.Add(new OriginalImagesExportProfile { RawExportStrategy = OriginalImagesRawExportStrategy.PreferRaw });
                Assert.True(await ProjectManager.SaveAsync(project));
                // Closing before loading makes LoadAsync read the project from disk, which the
                // NotSame check below confirms by expecting a new object.
                await ProjectManager.CloseAsync(project);

                Assert.True(await ProjectManager.LoadAsync(project.Location));
                // Found by location because loading produces a new instance; the cast gives typed
                // access to the settings and content.
                var loaded = (Project)ProjectManager.Projects.Single(p => p.Location == project.Location);

                Assert.NotSame(project, loaded);
                Assert.Equal("Storage", loaded.Title);
                Assert.IsType<PhotoSet>(loaded.ProjectContent);
                Assert.Equal(33, loaded.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>().FirstPhotoPositionDegrees);
                // The group count must still be five after reloading, so reading neither adds nor
                // drops settings groups.
                Assert.Equal(5, loaded.Settings.SettingsGroups.Count);
                var profile = Assert.IsType<OriginalImagesExportProfile>(Assert.Single(loaded.Settings.ExportProfiles));
                Assert.Equal(OriginalImagesRawExportStrategy.PreferRaw, profile.RawExportStrategy);
            }
            finally
            {
                // Runs even when an assertion fails, so the Storage project is neither left open
                // nor left on disk.
                await CloseAndDelete(project.Location);
            }
        }

        [Fact]
        public async Task SavePointWritesEveryOpenProject()
        {
            var factory = ProgramHost.Resolve<IProjectFactoryService>();
            var first = await factory.InitializeNewEmptyPhotoSetProjectAsync("First");
            var second = await factory.InitializeNewEmptyPhotoSetProjectAsync("Second");
            try
            {
                // A different product code in each project lets each file be checked for its own
                // value.
                first.ProductCode = "A-1";
                second.ProductCode = "B-2";

                // A single call writes both projects; the files are then read as text rather than
                // reloaded.
                await ProgramHost.Resolve<IProjectsSavePointService>().SaveAllProjects();

                Assert.Contains("A-1", ReadConfigFile(first.Location));
                Assert.Contains("B-2", ReadConfigFile(second.Location));
            }
            finally
            {
                await CloseAndDelete(first.Location);
                await CloseAndDelete(second.Location);
            }
        }

        [Fact]
        public async Task MigrationFromAnOlderVersionEditsTheSavedProjectFile()
        {
            var project = await ProgramHost.Resolve<IProjectFactoryService>().InitializeNewEmptyPhotoSetProjectAsync("Migrated");
            try
            {
                project.Settings.ExportProfiles.Add(new OriginalImagesExportProfile { ShouldOpenExportedImagesDirectoryOnCompletion = true });
                await ProjectManager.SaveAsync(project);
                // Checks the raw XML before migration: the flag set above is written as an element
                // with the value True.
                Assert.Contains("<ShouldOpenExportedImagesDirectoryOnCompletion>True<", ReadConfigFile(project.Location));

                var configuration = ProgramHost.Resolve<IConfigurationService>();
                // Setting the stored version to 1.11.9 makes ApplyMigrations treat the
                // installation as older. As the assertion after it shows, the migration then
                // writes the open-directory flag as False in the saved project file.
                configuration.SetRoamingValue("SolutionVersion", "1.11.9");
                await ProgramHost.Resolve<IMigrationsService>().ApplyMigrations();

                Assert.Contains("<ShouldOpenExportedImagesDirectoryOnCompletion>False<", ReadConfigFile(project.Location));
                // After migrating, the stored version equals the assembly version of the assembly
                // that defines IMigrationsService.
                Assert.Equal(typeof(IMigrationsService).Assembly.GetName().Version.ToString(), configuration.GetRoamingValue<string>("SolutionVersion"));
            }
            finally
            {
                await CloseAndDelete(project.Location);
            }
        }

        [Fact]
        public void ChangedSettingIsSavedAndReloaded()
        {
            var provider = ProgramHost.Resolve<IApplicationConfigurationProviderService>();
            var saved = 0;
            // Counts ConfigurationSaved events, so the test can check that a single SaveChanges
            // raises exactly one.
            provider.ConfigurationSaved += _ => saved++;
            // Remembered so the finally block can restore it and save again.
            var previous = provider.Configuration.Performance.MaxDegreeOfParallelism;
            try
            {
                provider.Configuration.Performance.MaxDegreeOfParallelism = previous + 3;
                provider.Configuration.Application.PreferredCulture = new System.Globalization.CultureInfo("ru-RU");
                provider.SaveChanges();

                // A new provider over the same configuration service has to read the stored
                // values, not the first provider's object in memory.
                var reloaded = new Valmetra.Photo3DStudio.Services.ApplicationConfigurationProviderService(ProgramHost.Resolve<IConfigurationService>());
                Assert.Equal(previous + 3, reloaded.Configuration.Performance.MaxDegreeOfParallelism);
                Assert.Equal("ru-RU", reloaded.Configuration.Application.PreferredCulture.Name);
                // The same value is also readable under the roaming key
                // "Performance.MaxDegreeOfParallelism".
                Assert.Equal(previous + 3, ProgramHost.Resolve<IConfigurationService>().GetRoamingValue<int>("Performance.MaxDegreeOfParallelism"));
                Assert.Equal(1, saved);
            }
            finally
            {
                provider.Configuration.Performance.MaxDegreeOfParallelism = previous;
                provider.SaveChanges();
            }
        }

        /// <summary>
        /// The location provider maps a project location to its config file, which is returned as
        /// whole text for substring checks.
        /// </summary>
        private static string ReadConfigFile(string location) =>
            File.ReadAllText(ProgramHost.Resolve<IProjectsLocationProviderService>().GetProjectConfigFile(location).FullName);

        /// <summary>
        /// Closes the project if the manager still lists it, then deletes its data directory
        /// recursively, with all its contents.
        /// </summary>
        private static async Task CloseAndDelete(string location)
        {
            var project = ProjectManager.Projects.FirstOrDefault(p => p.Location == location);
            if (project != null)
            {
                await ProjectManager.CloseAsync(project);
            }

            ProgramHost.Resolve<IProjectsLocationProviderService>().GetProjectDataDirectory(location).Delete(true);
        }
    }
}
