using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Catel.IoC;
using Catel.Runtime.Serialization;
using Catel.Runtime.Serialization.Xml;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.Commands;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Import.Models;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Import
{
    /// <summary>
    /// The services of the import as ApplicationInitializationService.RegisterServices registers
    /// them, with the open-file dialog, the message boxes and the UI thread (WPF) replaced, and the
    /// application data under a temporary HOME. The registrations are process-wide, so the import
    /// tests run in one collection, apart from the others.
    /// </summary>
    [CollectionDefinition(nameof(ImportRig), DisableParallelization = true)]
    public sealed class ImportRig : IOpenFileService, IMessageService, IDispatcherService, ICollectionFixture<ImportRig>, IDisposable
    {
        private readonly string _home = Directory.CreateTempSubdirectory("import-home").FullName;
        private readonly string _previousHome = Environment.GetEnvironmentVariable("HOME");
        private readonly object _uiThread = new object();

        public ImportRig()
        {
            Environment.SetEnvironmentVariable("HOME", _home);
            var serviceLocator = ServiceLocator.Default;
            serviceLocator.RegisterInstance<IOpenFileService>(this);
            serviceLocator.RegisterInstance<IMessageService>(this);
            serviceLocator.RegisterInstance<IDispatcherService>(this);
            serviceLocator.RegisterInstance<IFileSystem>(new FileSystem());
            serviceLocator.RegisterInstance<ISerializationConfiguration>(new XmlSerializationConfiguration
            {
                Culture = CultureInfo.InvariantCulture,
                ReaderSettings = new XmlReaderSettings { Async = true },
                WriterSettings = new XmlWriterSettings { Indent = true, Async = true },
            });
            var languageService = TypeFactory.Default.CreateInstance<NGettextLanguageService>();
            serviceLocator.RegisterInstance<ILanguageService>(languageService);
            serviceLocator.RegisterInstance<ILanguageServiceExtended>(languageService);
            serviceLocator.RegisterType<IApplicationConfigurationProviderService, ApplicationConfigurationProviderService>();
            serviceLocator.RegisterType<IBackgroundProcessManagerService, BackgroundProcessManagerService>();
            serviceLocator.RegisterType<IProjectManager, ProjectManager>();
            serviceLocator.RegisterType<IProjectsLocationProviderService, ProjectsLocationProviderService>();
            serviceLocator.RegisterType<IProjectInitializer, ProjectInitializerService>();
            serviceLocator.RegisterType<IProjectReader, ProjectReaderService>();
            serviceLocator.RegisterType<IProjectWriter, ProjectWriterService>();
            serviceLocator.RegisterType<IProjectManagementConfigurationService, MdiProjectManagementConfigurationService>();
            serviceLocator.RegisterType<IProjectValidator, ProjectValidatorService>();
            serviceLocator.RegisterType<IProjectSettingsSynchronizerService, ProjectSettingsSynchronizerService>();
            serviceLocator.RegisterType<IProjectsSavePointService, ProjectsSavePointService>();
            serviceLocator.RegisterType<IFileNamesParserService, FileNamesParserService>();
            serviceLocator.RegisterType<IProjectTitleGeneratorService, ProjectTitleGeneratorService>();
            serviceLocator.RegisterType<IPhotoSetContentManagerService, PhotoSetContentManagerService>();
            serviceLocator.RegisterType<IProjectFactoryService, ProjectFactoryService>();
            serviceLocator.RegisterType<ImportProjectBackgroundProcess.Factory>();
            // As InitializeCommands creates it, without the key gesture (WPF).
            serviceLocator.ResolveType<Catel.MVVM.ICommandManager>().CreateCommand(Commands.Application.ImportProject, throwExceptionWhenCommandIsAlreadyCreated: false);
        }

        public string[] PickedFiles { get; set; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _previousHome);
            Directory.Delete(_home, true);
        }

        /// <summary>
        /// Picks the files in the open dialog, runs the command (Ctrl+O) and waits for the imports it
        /// starts; returns the photo set of each new project.
        /// </summary>
        public async Task<PhotoSet[]> ImportAsync(params string[] files)
        {
            var processes = new List<BackgroundProcessBase>();
            var backgroundProcesses = ServiceLocator.Default.ResolveType<IBackgroundProcessManagerService>().BackgroundProcesses;
            void Collect(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => processes.AddRange(e.NewItems?.OfType<BackgroundProcessBase>() ?? Enumerable.Empty<BackgroundProcessBase>());
            backgroundProcesses.CollectionChanged += Collect;
            try
            {
                PickedFiles = files;
                var container = TypeFactory.Default.CreateInstance<ApplicationImportProjectCommandContainer>();
                await ((Catel.MVVM.TaskCommand<object>)container.Command).ExecuteAsync(null);
                await Task.WhenAll(processes.Select(p => p.Task)).WaitAsync(TimeSpan.FromSeconds(20));
                return ServiceLocator.Default.ResolveType<IProjectManager>().Projects.Cast<Project>()
                    .Skip(ServiceLocator.Default.ResolveType<IProjectManager>().Projects.Count() - processes.Count)
                    .Select(p => (PhotoSet)p.ProjectContent)
                    .ToArray();
            }
            finally
            {
                backgroundProcesses.CollectionChanged -= Collect;
            }
        }

        public Task<DetermineOpenFileResult> DetermineFileAsync(DetermineOpenFileContext context) =>
            Task.FromResult(new DetermineOpenFileResult { Result = true, FileName = PickedFiles[0], FileNames = PickedFiles });

        public Task<MessageResult> ShowAsync(string message, string caption = "", MessageButton button = MessageButton.OK, MessageImage icon = MessageImage.None) =>
            throw new InvalidOperationException(message);

        public Task<MessageResult> ShowErrorAsync(Exception exception) => throw exception;

        public Task<MessageResult> ShowErrorAsync(string message, string caption = "") => ShowAsync(message);

        public Task<MessageResult> ShowWarningAsync(string message, string caption = "") => ShowAsync(message);

        public Task<MessageResult> ShowInformationAsync(string message, string caption = "") => ShowAsync(message);

        public void Invoke(Action action, bool onlyInvokeWhenNoAccess = true)
        {
            lock (_uiThread)
            {
                action();
            }
        }

        public void BeginInvoke(Action action, bool onlyBeginInvokeWhenNoAccess = true) => Invoke(action);

        public Task InvokeAsync(Action action)
        {
            Invoke(action);
            return Task.CompletedTask;
        }

        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            lock (_uiThread)
            {
                return Task.FromResult(func());
            }
        }

        public Task InvokeTaskAsync(Func<Task> func) => func();

        public Task<T> InvokeTaskAsync<T>(Func<Task<T>> func) => func();
    }
}
