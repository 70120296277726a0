using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.Commands;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Import.Models;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Photo3DStudio.Tests.Import
{
    /// <summary>
    /// The program's services with the import's registered as the program registers them, the
    /// Application.ImportProject command created, and the open-file dialog (WPF) answering with the
    /// picked files. Each test gets a folder for its files; the projects it imports are deleted.
    /// </summary>
    internal sealed class ImportHost : IDisposable
    {
        private static readonly OpenFileDialog Dialog = new OpenFileDialog();
        private readonly List<Project> _projects = new List<Project>();

        static ImportHost()
        {
            ProgramHost.Resolve<IProjectManager>();
            var serviceLocator = ServiceLocator.Default;
            serviceLocator.RegisterInstance<IOpenFileService>(Dialog);
            // As InitializeCommands creates it, without its key gesture (WPF).
            serviceLocator.ResolveType<ICommandManager>().CreateCommand(Commands.Application.ImportProject, throwExceptionWhenCommandIsAlreadyCreated: false);
        }

        public string Folder { get; } = Directory.CreateTempSubdirectory("import").FullName;

        /// <summary>
        /// Picks the files in the open dialog, runs the command (Ctrl+O) and waits for the imports it
        /// starts; returns the photo set of each new project.
        /// </summary>
        public async Task<PhotoSet[]> ImportAsync(params string[] names)
        {
            var processes = new List<BackgroundProcessBase>();
            var backgroundProcesses = ProgramHost.Resolve<IBackgroundProcessManagerService>().BackgroundProcesses;
            void Collect(object sender, NotifyCollectionChangedEventArgs e) => processes.AddRange(e.NewItems?.OfType<BackgroundProcessBase>() ?? Enumerable.Empty<BackgroundProcessBase>());
            backgroundProcesses.CollectionChanged += Collect;
            var projectsBefore = ProgramHost.Resolve<IProjectManager>().Projects.ToArray();
            try
            {
                Dialog.Picked = names.Select(n => Path.Combine(Folder, n)).ToArray();
                var container = TypeFactory.Default.CreateInstance<ApplicationImportProjectCommandContainer>();
                await ((TaskCommand<object>)container.Command).ExecuteAsync(null);
                await Task.WhenAll(processes.Select(p => p.Task)).WaitAsync(TimeSpan.FromSeconds(20));
            }
            finally
            {
                backgroundProcesses.CollectionChanged -= Collect;
                _projects.AddRange(ProgramHost.Resolve<IProjectManager>().Projects.Except(projectsBefore).Cast<Project>());
            }

            return _projects.Select(p => (PhotoSet)p.ProjectContent).ToArray();
        }

        public void Dispose()
        {
            foreach (var project in _projects)
            {
                ProgramHost.Resolve<IProjectManager>().CloseAsync(project).GetAwaiter().GetResult();
                ProgramHost.Resolve<IProjectsLocationProviderService>().GetProjectDataDirectory(project.Location).Delete(true);
            }

            Directory.Delete(Folder, true);
        }

        private sealed class OpenFileDialog : IOpenFileService
        {
            public string[] Picked { get; set; }

            public Task<DetermineOpenFileResult> DetermineFileAsync(DetermineOpenFileContext context) =>
                Task.FromResult(new DetermineOpenFileResult { Result = true, FileName = Picked[0], FileNames = Picked });
        }
    }
}
