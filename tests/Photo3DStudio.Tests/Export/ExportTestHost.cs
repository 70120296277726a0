/*
 * Builds the export services on top of ProgramHost's registrations. Each test gets a project with
 * a four-image photo set on disk and an empty temporary export folder. The static constructor
 * registers the recorders and export types once, and each instance clears the shared recorders and
 * creates its folders and images. RunExport points a profile at the export folder and runs it
 * through IExportBackgroundProcessRunnerService, and Dispose removes both folders.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.Services;
using OpenCvSharp;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.Export;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Photo3DStudio.Tests.Export
{
    /// <summary>
    /// The export services as the program registers them, with recorders in place of the message
    /// boxes and toasts (WPF), and a photo set of four small images saved in a new project folder.
    /// </summary>
    internal sealed class ExportTestHost : IDisposable
    {
        public static ProgramHost.RecordingMessageService Messages => ProgramHost.Messages;
        /// <summary>
        /// Static and shared by every host, which is why each new host empties Paths.
        /// </summary>
        public static readonly RecordingNotificationService Notifications = new RecordingNotificationService();

        /// <summary>
        /// Runs once, before the class is first used, so these registrations are made a single time
        /// however many hosts the tests create.
        /// </summary>
        static ExportTestHost()
        {
            // The program's services first, then the export's and the recorders.
            ProgramHost.Resolve<IProjectManager>();
            var serviceLocator = ServiceLocator.Default;
            serviceLocator.RegisterInstance<INotificationService>(Notifications);
            serviceLocator.RegisterType<IRibbonBackstageControlService, RibbonBackstageControlService>();
            serviceLocator.RegisterType<IExportBackgroundProcessFactoryService, ExportBackgroundProcessFactoryService>();
            serviceLocator.RegisterType<IExportBackgroundProcessRunnerService, ExportBackgroundProcessRunnerService>();
            serviceLocator.RegisterType<IExportImageNameTemplateModelFactory, ExportImageNameTemplateModelFactory>();
        }

        public ExportTestHost()
        {
            Messages.Clear();
            Notifications.Paths.Clear();
            ExportDirectory = Directory.CreateTempSubdirectory("export").FullName;
            // A new GUID as Location gives every host its own project data directory.
            Project = new Project { Location = Guid.NewGuid().ToString(), ProductCode = "P1" };
            var photoSet = new PhotoSet { Project = Project };
            Project.ProjectContent = photoSet;
            var projectDirectory = Locations.GetProjectDataDirectory(Project.Location);
            projectDirectory.Create();
            for (var i = 0; i < 4; i++)
            {
                // A Mat is rows × columns, so each image is 40 wide and 30 high, matching
                // ResolutionX and ResolutionY below. The first channel, blue in OpenCV's BGR
                // order, is 0, 40, 80 and 120, so the four images differ.
                using var image = new Mat(30, 40, MatType.CV_8UC3, new Scalar(40 * i, 100, 200));
                image.SaveImage(Path.Combine(projectDirectory.FullName, $"{i}.png"));
                photoSet.AddImage(new PhotoSetImage
                {
                    PhotoSet = photoSet, Id = $"{i}", OrderingId = i, SourceName = $"{i}.png",
                    OriginalFileName = $"{i}.png", ResolutionX = 40, ResolutionY = 30
                }, 0, false);
            }
        }

        public Project Project { get; }

        public string ExportDirectory { get; }

        public static IProjectsLocationProviderService Locations => ServiceLocator.Default.ResolveType<IProjectsLocationProviderService>();

        public string ProjectDirectory => Locations.GetProjectDataDirectory(Project.Location).FullName;

        public async Task RunExport(ExportProfileBase profile, string folder = "")
        {
            // With the default empty folder, Path.Combine returns ExportDirectory itself.
            profile.RootDirectoryPath = Path.Combine(ExportDirectory, folder);
            await ServiceLocator.Default.ResolveType<IExportBackgroundProcessRunnerService>().RunExport(Project, profile);
        }

        public void Dispose()
        {
            Directory.Delete(ExportDirectory, true);
            Directory.Delete(ProjectDirectory, true);
        }

        public sealed class RecordingNotificationService : INotificationService
        {
            /// <summary>
            /// A ConcurrentQueue lets paths be enqueued from whatever thread the export finishes
            /// on.
            /// </summary>
            public ConcurrentQueue<string> Paths { get; } = new ConcurrentQueue<string>();

            public Task ShowExportCompleted(string path)
            {
                Paths.Enqueue(path);
                return Task.CompletedTask;
            }

            public Task ShowExportToCloudCompleted(string photoSetId) => throw new NotSupportedException();
        }
    }
}
