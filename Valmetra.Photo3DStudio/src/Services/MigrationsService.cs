/*
 * Brings stored settings and on-disk project config files up to date when the application version
 * changes. ApplyMigrations compares the version stored under a roaming configuration key with the
 * running assembly's version. When they differ, it runs in array order every migration whose
 * version is above the stored one, saving that migration's version after each success. The
 * constructor builds the list as closures over the configuration service. The file migrations
 * resolve the projects location service at run time and rewrite each project's config file in
 * place. Finally the current version is stored, so the next start finds nothing to do.
 */
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Valmetra.Photo3DStudio.Services
{
    using System;
    using System.IO;
    using System.IO.Abstractions;
    using System.Threading.Tasks;
    using System.Xml;
    using Catel.Configuration;
    using Catel.IoC;
    using Serilog;

    internal class MigrationsService : IMigrationsService
    {
        // ReSharper disable once InconsistentNaming
        private const string SolutionVersionParameterName = "SolutionVersion";
        private readonly IConfigurationService _configurationService;
        /// <summary>
        /// The loop never sorts this list, so entries must stay in ascending version order for
        /// migrations to run in version order.
        /// </summary>
        private readonly Migration[] _migrations;

        /// <summary>
        /// Immutable pair of the version that brought a change and the async step that converts
        /// existing data to match it.
        /// </summary>
        private class Migration
        {
            public readonly Version Version;
            public readonly Func<Task> OnApply;

            public Migration(Version version, Func<Task> onApply)
            {
                Version = version;
                OnApply = onApply;
            }
        }

        /// <summary>
        /// Each migration is awaited before the next starts, so later steps see the changes made by
        /// earlier ones.
        /// </summary>
        public async Task ApplyMigrations()
        {
            Version currentVersion = typeof(ApplicationConfigurationProviderService).Assembly.GetName().Version;
            string currentVersionString = currentVersion.ToString();

            // With no stored value the current version comes back, so a first start runs no
            // migrations and only records the version.
            string previousVersionString = _configurationService.GetRoamingValue(SolutionVersionParameterName, currentVersionString);
            Log.Information("Starting migrations, previous version is {PreviousVersion}, current version is {CurrentVersion}", previousVersionString, currentVersionString);

            if (previousVersionString == currentVersionString)
            {
                Log.Information("No migrations needed");
            }
            else
            {
                // The stored string must parse as a version; a malformed value throws here before
                // any migration runs.
                var previousVersion = new Version(previousVersionString);

                foreach (var migration in _migrations)
                {
                    try
                    {
                        if (migration.Version.CompareTo(previousVersion) <= 0)
                            continue;

                        Log.Information("Applying migration for version {Version}", migration.Version);
                        await migration.OnApply().ConfigureAwait(false);
                        // Recording the version after each success means a failure leaves the
                        // stored version at the last completed step, so the next start resumes at
                        // the failed migration instead of repeating earlier ones.
                        _configurationService.SetRoamingValue(SolutionVersionParameterName, migration.Version);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error during migration for version {Version}", migration.Version);
                        // Rethrowing stops the loop and skips the final version update below.
                        throw;
                    }
                    // The continue above jumps past this line, so only applied migrations log
                    // success.
                    Log.Information("Migration for version {Version} successfully applied", migration.Version);
                }
            }

            // Reached only when every pending migration succeeded; it also overwrites a stored
            // version that was newer than the running one.
            _configurationService.SetRoamingValue(SolutionVersionParameterName, currentVersion);
        }

        public MigrationsService(IConfigurationService configurationService)
        {
            _configurationService = configurationService;

            // The lambdas capture this, so the resolver and configuration service are used when
            // ApplyMigrations runs, not at construction.
            _migrations = new[]
            {
                new Migration(new Version("1.9.3"), async () =>
                {
                    // An absent key also yields 2, so both unset and old default values become the
                    // processor count, e.g. 8 on an eight-core machine.
                    if (_configurationService.GetRoamingValue("Performance.MaxDegreeOfParallelism", 2) == 2)
                    {
                        Log.Information("Changing max degree of parallelism from old default value");
                        _configurationService.SetRoamingValue("Performance.MaxDegreeOfParallelism", Environment.ProcessorCount);
                    }

                    var projectsLocationProviderService = this.GetDependencyResolver().Resolve<IProjectsLocationProviderService>();
                    var projectsDataDirectory = projectsLocationProviderService.ProjectsDataDirectory;
                    // Every subdirectory of the projects data directory is treated as a project
                    // and identified by its directory name.
                    foreach (var projectDirectory in projectsDataDirectory.EnumerateDirectories())
                    {
                        Log.Information("Replacing Autosave with AutoSave for project {ProjectLocation}", projectDirectory.Name);

                        // Projects whose config file does not exist are skipped without error.
                        var configFile = projectsLocationProviderService.GetProjectConfigFile(projectDirectory.Name);
                        if (configFile.Exists)
                        {
                            string contents;
                            using (var reader = configFile.OpenText())
                            {
                                contents = await reader.ReadToEndAsync().ConfigureAwait(false);
                                // Replace is ordinal and case-sensitive and hits every occurrence;
                                // AutoSave does not contain Autosave, so running this again
                                // changes nothing.
                                contents = contents.Replace("Autosave", "AutoSave");
                            }

                            // The file is reopened only after the reader is disposed; Truncate
                            // empties it, then the text held in memory is written back.
                            using (var fs = configFile.Open(FileMode.Truncate, FileAccess.Write))
                            {
                                using (var sw = new StreamWriter(fs))
                                {
                                    await sw.WriteAsync(contents).ConfigureAwait(false);
                                    await sw.FlushAsync().ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }),
                new Migration(new Version("1.11.0"), async () =>
                {
                    var projectsLocationProviderService = this.GetDependencyResolver().Resolve<IProjectsLocationProviderService>();
                    var projectsDataDirectory = projectsLocationProviderService.ProjectsDataDirectory;
                    foreach (var projectDirectory in projectsDataDirectory.EnumerateDirectories())
                    {
                        Log.Information("Converting PhotoSet structure for project {ProjectLocation}", projectDirectory.Name);

                        var configFile = projectsLocationProviderService.GetProjectConfigFile(projectDirectory.Name);
                        if (configFile.Exists)
                        {
                            var doc = new XmlDocument();
                            using (var s = configFile.OpenRead())
                            {
                                doc.Load(s);
                                // no need to convert if new structure elements already exist
                                if (doc.GetElementsByTagName("PhotoSetRow").Count != 0)
                                    continue;

                                // Indexing [0] and the casts require a ProjectContent element
                                // whose first child is an element; otherwise an exception
                                // propagates and halts all remaining migrations.
                                var projectContentElement = (XmlElement)doc.GetElementsByTagName("ProjectContent")[0];

                                // old ProjectContent children become the children of the new first row
                                var photoSetsOld = (XmlElement)projectContentElement.FirstChild;
                                // The old collection is detached and stripped of its attributes
                                // before being nested two levels deeper, giving ProjectContent,
                                // then Rows, then PhotoSetRow, then the old element.
                                projectContentElement.RemoveChild(photoSetsOld);
                                photoSetsOld.RemoveAllAttributes();
                                var photoSetRow0 = doc.CreateElement("PhotoSetRow");
                                photoSetRow0.SetAttribute("xmlns", "http://schemas.datacontract.org/2004/07/Valmetra.Photo3DStudio.Core.ProjectManagement.Models");
                                photoSetRow0.AppendChild(photoSetsOld);

                                // new Rows element becomes the new first child of ProjectContent
                                var rows = doc.CreateElement("Rows");
                                rows.SetAttribute("ctl:graphid", "3");
                                rows.SetAttribute("xmlns:i", "http://www.w3.org/2001/XMLSchema-instance");
                                rows.PrependChild(photoSetRow0);
                                projectContentElement.PrependChild(rows);

                                // add new 2D dimensions with converted values
                                var rowsCount = doc.CreateElement("RowsCount");
                                rowsCount.InnerText = "1";
                                var colsCount = doc.CreateElement("ColsCount");
                                // All old sets become one row: an old element with 4 child nodes
                                // yields RowsCount 1 and ColsCount 4.
                                colsCount.InnerText = photoSetsOld.ChildNodes.Count.ToString();
                                projectContentElement.AppendChild(rowsCount);
                                projectContentElement.AppendChild(colsCount);

                                // update file name template and potentially break user defined templates (sorry for that)
                                foreach (XmlNode frameNameTemplate in doc.GetElementsByTagName("FrameNameTemplate"))
                                {
                                    // Example: {{ FrameNumber }} becomes {{ FrameNumberX }}_{{
                                    // FrameNumberY }}. A second run would expand FrameNumberX
                                    // again, which the PhotoSetRow check above prevents.
                                    frameNameTemplate.InnerText = frameNameTemplate.InnerText.Replace("FrameNumber", "FrameNumberX }}_{{ FrameNumberY");
                                }

                                // update image name template and potentially break user defined templates (sorry for that)
                                foreach (XmlNode imageNameTemplate in doc.GetElementsByTagName("ImageNameTemplate"))
                                {
                                    imageNameTemplate.InnerText = imageNameTemplate.InnerText.Replace("ImageNumber", "ProductCode");
                                }
                            }

                            // Only documents without PhotoSetRow get here, because the continue
                            // above skips the write for converted files; the read stream is
                            // already closed, so Truncate can reopen the file.
                            using (var fs = configFile.Open(FileMode.Truncate, FileAccess.Write))
                            {
                                using (var sw = new StreamWriter(fs))
                                {
                                    doc.Save(sw);
                                    await sw.FlushAsync().ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }),
                new Migration(new Version("1.11.10"), async () =>
{
                    var projectsLocationProviderService = this.GetDependencyResolver().Resolve<IProjectsLocationProviderService>();
                    var projectsDataDirectory = projectsLocationProviderService.ProjectsDataDirectory;
                    foreach (var projectDirectory in projectsDataDirectory.EnumerateDirectories())
                    {
                        Log.Information("Disabling automatic directory opening on originals export for project {ProjectLocation}", projectDirectory.Name);

                        var configFile = projectsLocationProviderService.GetProjectConfigFile(projectDirectory.Name);
                        if (configFile.Exists)
                        {
                            string contents;
                            using (var reader = configFile.OpenText())
                            {
                                contents = await reader.ReadToEndAsync().ConfigureAwait(false);
                                // Only the exact literal element with True changes; other spacing
                                // or casing is left as it is.
                                contents = contents.Replace("<ShouldOpenExportedImagesDirectoryOnCompletion>True</ShouldOpenExportedImagesDirectoryOnCompletion>", "<ShouldOpenExportedImagesDirectoryOnCompletion>False</ShouldOpenExportedImagesDirectoryOnCompletion>");
                            }

                            using (var fs = configFile.Open(FileMode.Truncate, FileAccess.Write))
                            {
                                using (var sw = new StreamWriter(fs))
                                {
                                    await sw.WriteAsync(contents).ConfigureAwait(false);
                                    await sw.FlushAsync().ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }),
                new Migration(new Version("1.11.12"), async () =>
                {
                    var projectsLocationProviderService = this.GetDependencyResolver().Resolve<IProjectsLocationProviderService>();
                    var projectsDataDirectory = projectsLocationProviderService.ProjectsDataDirectory;
                    foreach (var projectDirectory in projectsDataDirectory.EnumerateDirectories())
                    {
                        Log.Information("Changing old default img3d_ImageNumber to simple ProductCode for project {Project}", projectDirectory.Name);

                        var configFile = projectsLocationProviderService.GetProjectConfigFile(projectDirectory.Name);
                        if (configFile.Exists)
                        {
                            string contents;
                            using (var reader = configFile.OpenText())
                            {
                                contents = await reader.ReadToEndAsync().ConfigureAwait(false);
                                // Only the exact old default template is replaced, so custom
                                // templates stay as they are; a template that the 1.11.0 step
                                // already turned into img3d_{{ ProductCode }} no longer matches
                                // this literal.
                                contents = contents.Replace("<ImageNameTemplate>img3d_{{ ImageNumber }}</ImageNameTemplate>", "<ImageNameTemplate>{{ ProductCode }}</ImageNameTemplate>");
                            }

                            using (var fs = configFile.Open(FileMode.Truncate, FileAccess.Write))
                            {
                                using (var sw = new StreamWriter(fs))
                                {
                                    await sw.WriteAsync(contents).ConfigureAwait(false);
                                    await sw.FlushAsync().ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }),
                new Migration(new Version("1.13.0"), async () =>
                {
                    Log.Information("Changing updates URI");
                    // Both values are overwritten no matter what the user had set.
                    _configurationService.SetRoamingValue("Application.UpdatesUri", "https://releases.studio-vendor.example");
                    Log.Information("Changing activation service URL");
                    _configurationService.SetRoamingValue("Application.ActivationServiceUrl", "https://activation.studio-vendor.example");
                    // Awaiting a completed task keeps this a valid async Func<Task> while doing no
                    // asynchronous work.
                    await Task.CompletedTask.ConfigureAwait(false);
                }),
                new Migration(new Version("1.17.3"), async () =>
                {
                    // Only an exact 6.1 match gets the older SDK version string; every other OS
                    // version, older or newer, gets the newer one.
                    var version = Environment.OSVersion.Version;
                    // on Windows 7 set to latest version supporting its, everything else set to latest version available
                    if (version.Major == 6 && version.Minor == 1)
                    {
                        Log.Information("OS is Windows 7, setting EDSDK to latest compatible version 13.13.0");
                        _configurationService.SetRoamingValue("Application.CanonEdsdkVersion", "13.13.0");
                    }
                    else
                    {
                        Log.Information("Bumping EDSDK to latest version 13.13.41");
                        _configurationService.SetRoamingValue("Application.CanonEdsdkVersion", "13.13.41");
                    }

                    await Task.CompletedTask.ConfigureAwait(false);
                }),
                new Migration(new Version("1.17.5"), async () =>
                {
                    Log.Information("Resetting watermark position");
                    // Both offsets go back to 0 whatever their current values.
                    _configurationService.SetRoamingValue("Filters.WatermarkPositionLeft", 0);
                    _configurationService.SetRoamingValue("Filters.WatermarkPositionTop", 0);
                    await Task.CompletedTask.ConfigureAwait(false);
                }),
            };
        }
    }
}
