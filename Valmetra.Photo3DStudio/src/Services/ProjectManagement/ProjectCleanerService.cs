/*
 * Deletes a project's data directory from disk whenever the project manager reports that a project
 * was closed, failed to load or failed to activate. StartListenProjectManager attaches the three
 * handlers and StopListenProjectManager detaches the same three. Each handler first waits for the
 * dispatcher to run an empty action, then invalidates commands, then starts the deletion on a
 * background task that it does not wait for.
 */
namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    using System.Threading.Tasks;
    using Catel.MVVM;
    using Catel.Services;
    using Orc.ProjectManagement;
    using Valmetra.Photo3DStudio.Common.Extensions;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
    using Serilog;

    internal class ProjectCleanerService : IProjectCleanerService
    {
        private readonly IProjectManager _projectManager;
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;
        private readonly IDispatcherService _dispatcherService;
        private readonly ICommandManager _commandManager;

        public ProjectCleanerService(
            IProjectManager projectManager,
            IProjectsLocationProviderService projectsLocationProviderService,
            IDispatcherService dispatcherService,
            ICommandManager commandManager)
        {
            _projectManager = projectManager;
            _projectsLocationProviderService = projectsLocationProviderService;
            _dispatcherService = dispatcherService;
            _commandManager = commandManager;
        }

        public void CleanProjectLocation(string location)
        {
            // The provider maps the project location to its data directory.
            var dataDirectory = _projectsLocationProviderService.GetProjectDataDirectory(location);

            // A directory that does not exist is skipped, so cleaning the same location a second
            // time does nothing.
            if (dataDirectory.Exists)
            {
                Log.Information("Cleaning project directory {DirectoryPath}", dataDirectory.FullName);
                // Passing true deletes the directory recursively, with every file and subfolder in
                // it.
                dataDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Call StopListenProjectManager to remove these handlers. It removes exactly the three
        /// added here.
        /// </summary>
        public void StartListenProjectManager()
        {
            _projectManager.ProjectLoadingFailedAsync += OnProjectLoadingFailedAsync;
            _projectManager.ProjectActivationFailedAsync += OnProjectActivationFailedAsync;
            _projectManager.ProjectClosedAsync += OnProjectClosedAsync;
        }

        public void StopListenProjectManager()
        {
            _projectManager.ProjectLoadingFailedAsync -= OnProjectLoadingFailedAsync;
            _projectManager.ProjectActivationFailedAsync -= OnProjectActivationFailedAsync;
            _projectManager.ProjectClosedAsync -= OnProjectClosedAsync;
        }

        private async Task OnProjectClosedAsync(object sender, ProjectEventArgs e)
        {
            // Awaiting an empty dispatcher action returns only after the dispatcher has processed
            // this queued item. Because of ConfigureAwait(false), the rest of the method does not
            // resume on the dispatcher's context.
            await _dispatcherService.InvokeAsync(() => { }).ConfigureAwait(false);

            // Commands re-evaluate whether they can execute, so their state reflects that the
            // project is gone.
            _commandManager.InvalidateCommands();

            // The directory is deleted on a thread-pool task. Forget lets the handler return to
            // the project manager without waiting for the deletion to finish.
            Task.Run(() =>
            {
                CleanProjectLocation(e.Location);
            }).Forget();
        }

        private async Task OnProjectActivationFailedAsync(object sender, ProjectErrorEventArgs e)
        {
            await _dispatcherService.InvokeAsync(() => { }).ConfigureAwait(false);

            _commandManager.InvalidateCommands();

            // Handles activation failures the same way a close is handled: dispatcher round-trip,
            // command refresh, then background deletion of the location.
            Task.Run(() =>
            {
                CleanProjectLocation(e.Location);
            }).Forget();
        }

        private async Task OnProjectLoadingFailedAsync(object sender, ProjectErrorEventArgs e)
        {
            await _dispatcherService.InvokeAsync(() => { }).ConfigureAwait(false);

            _commandManager.InvalidateCommands();

            // Handles loading failures the same way: dispatcher round-trip, command refresh, then
            // background deletion of the location.
            Task.Run(() =>
            {
                CleanProjectLocation(e.Location);
            }).Forget();
        }
    }
}
