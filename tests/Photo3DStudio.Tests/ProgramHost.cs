/*
 * Builds one shared set of the program's services in Catel's default service locator and gives
 * tests typed access to them through Resolve. The static constructor runs before the first use of
 * Resolve or Messages. It registers the message, dispatcher, file system and XML serialization
 * services first, then the language service, and then the configuration, background process,
 * project, import and image processing services. An inline dispatcher guarded by a lock and a
 * message recorder replace the interactive ones. An xUnit collection definition turns off parallel
 * runs for the "Program" collection.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Abstractions;
using System.Threading.Tasks;
using System.Xml;
using Catel.IoC;
using Catel.Runtime.Serialization;
using Catel.Runtime.Serialization.Xml;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.ImageProcessing.Models;
using Valmetra.Photo3DStudio.Import.Models;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.ImageProcessing;
using Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests
{
    /// <summary>
    /// The program's services in Catel's service locator, registered as
    /// ApplicationInitializationService.RegisterServices registers them, with an inline dispatcher
    /// and a recording message box in place of the WPF ones. Tests that use it share the
    /// "Program" collection, so they run one after another.
    /// </summary>
    internal static class ProgramHost
    {
        /// <summary>
        /// The shared message recorder; Studio swaps in its own and registers this one again in its
        /// Dispose.
        /// </summary>
        public static readonly RecordingMessageService Messages = new RecordingMessageService();

        static ProgramHost()
        {
            // Registrations go into ServiceLocator.Default, so any code that resolves from the
            // default locator sees them, not only the tests.
            var serviceLocator = ServiceLocator.Default;
            serviceLocator.RegisterInstance<IMessageService>(Messages);
            serviceLocator.RegisterInstance<IDispatcherService>(new InlineDispatcherService());
            serviceLocator.RegisterInstance<IFileSystem>(new FileSystem());
            serviceLocator.RegisterType<ISerializer, XmlSerializer>();
            // The invariant culture makes numbers and dates serialize the same way on every
            // machine, and Async set to true on both settings allows async XML reads and writes.
            serviceLocator.RegisterInstance<ISerializationConfiguration>(new XmlSerializationConfiguration
            {
                Culture = CultureInfo.InvariantCulture,
                ReaderSettings = new XmlReaderSettings { Async = true },
                WriterSettings = new XmlWriterSettings { Indent = true, Async = true },
            });
            // Built through the type factory so that its constructor dependencies are filled from
            // the locator; the one instance is then registered under both language interfaces.
            var languageService = serviceLocator.ResolveType<ITypeFactory>().CreateInstanceWithParametersAndAutoCompletion<NGettextLanguageService>();
            serviceLocator.RegisterInstance<ILanguageService>(languageService);
            serviceLocator.RegisterInstance<ILanguageServiceExtended>(languageService);
            serviceLocator.RegisterType<IApplicationConfigurationProviderService, ApplicationConfigurationProviderService>();
            serviceLocator.RegisterType<IBackgroundProcessManagerService, BackgroundProcessManagerService>();
            serviceLocator.RegisterType<IProjectsLocationProviderService, ProjectsLocationProviderService>();
            serviceLocator.RegisterType<IProjectInitializer, ProjectInitializerService>();
            serviceLocator.RegisterType<IProjectReader, ProjectReaderService>();
            serviceLocator.RegisterType<IProjectWriter, ProjectWriterService>();
            serviceLocator.RegisterType<IProjectManagementConfigurationService, MdiProjectManagementConfigurationService>();
            serviceLocator.RegisterType<IMigrationsService, MigrationsService>();
            serviceLocator.RegisterType<IProjectValidator, ProjectValidatorService>();
            serviceLocator.RegisterType<IProjectSettingsSynchronizerService, ProjectSettingsSynchronizerService>();
            serviceLocator.RegisterType<IProjectsSavePointService, ProjectsSavePointService>();
            serviceLocator.RegisterType<IProjectTitleGeneratorService, ProjectTitleGeneratorService>();
            serviceLocator.RegisterType<IProjectFactoryService, ProjectFactoryService>();
            serviceLocator.RegisterType<IFileNamesParserService, FileNamesParserService>();
            serviceLocator.RegisterType<IPhotoSetContentManagerService, PhotoSetContentManagerService>();
            serviceLocator.RegisterType<IWatermarkCacheService, WatermarkCacheService>();
            serviceLocator.RegisterType<IImageProcessingService, ImageProcessingService>();
            // The factory types are registered as themselves, so they can be resolved directly by
            // their own type.
            serviceLocator.RegisterType<ImportProjectBackgroundProcess.Factory>();
            serviceLocator.RegisterType<RegeneratePreviewsBackgroundProcess.Factory>();
        }

        /// <summary>
        /// Any call here first triggers the static constructor, so the registrations exist before
        /// the first resolution.
        /// </summary>
        public static T Resolve<T>() => ServiceLocator.Default.ResolveType<T>();

        /// <summary>
        /// Runs on the caller's thread, one call at a time as on the UI thread.
        /// </summary>
        public sealed class InlineDispatcherService : IDispatcherService
        {
            /// <summary>
            /// Stands in for the UI thread: one lock ensures that no two dispatched actions run at
            /// the same time, even when they come from different threads.
            /// </summary>
            private readonly object _uiThread = new object();

            /// <summary>
            /// Runs the action at once under the lock, whatever onlyInvokeWhenNoAccess says.
            /// </summary>
            public void Invoke(Action action, bool onlyInvokeWhenNoAccess = true)
            {
                lock (_uiThread)
                {
                    action();
                }
            }

            /// <summary>
            /// BeginInvoke also runs synchronously, so the caller continues only after the action
            /// has finished.
            /// </summary>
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
                    // The function runs under the lock, and its result is wrapped in a task that
                    // has already completed.
                    return Task.FromResult(func());
                }
            }

            /// <summary>
            /// Task functions are called without the lock; the caller gets back the function's own
            /// task.
            /// </summary>
            public Task InvokeTaskAsync(Func<Task> func) => func();

            public Task<T> InvokeTaskAsync<T>(Func<Task<T>> func) => func();
        }

        public sealed class RecordingMessageService : IMessageService
        {
            /// <summary>
            /// Every message text in the order shown, for assertions.
            /// </summary>
            public ConcurrentQueue<string> Shown { get; } = new ConcurrentQueue<string>();

            /// <summary>The answer to questions.</summary>
            public MessageResult Answer { get; set; } = MessageResult.Yes;

            public void Clear() => Shown.Clear();

            /// <summary>
            /// Records only the message and ignores caption, buttons and icon; every call answers
            /// with the current Answer.
            /// </summary>
            public Task<MessageResult> ShowAsync(string message, string caption = "", MessageButton button = MessageButton.OK, MessageImage icon = MessageImage.None)
            {
                Shown.Enqueue(message);
                return Task.FromResult(Answer);
            }

            /// <summary>
            /// Exceptions are recorded as their full ToString text, which includes the type,
            /// message and stack trace.
            /// </summary>
            public Task<MessageResult> ShowErrorAsync(Exception exception) => ShowAsync(exception.ToString());

            public Task<MessageResult> ShowErrorAsync(string message, string caption = "") => ShowAsync(message);

            public Task<MessageResult> ShowWarningAsync(string message, string caption = "") => ShowAsync(message);

            public Task<MessageResult> ShowInformationAsync(string message, string caption = "") => ShowAsync(message);
        }
    }

    /// <summary>
    /// DisableParallelization stops this collection from running at the same time as any other
    /// test.
    /// </summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public sealed class ProgramCollection
    {
    }
}
