// Stand-in for Orc.ProjectManagement's ProjectManager (the package is not served). Loading
// validates the location, reads the project through the registered reader, validates the project
// and then adds and activates it; a failure raises ProjectLoadingFailedAsync instead. Closing the
// active project activates the last one still open. Handlers run on the caller's context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Catel.Data;
using Catel.IoC;

namespace Orc.ProjectManagement
{
    public class ProjectManager : IProjectManager
    {
        private readonly List<IProject> _projects = new List<IProject>();
        private readonly IProjectInitializer _projectInitializer;
        private readonly IProjectValidator _projectValidator;
        private readonly IServiceLocator _serviceLocator;
        private readonly IProjectManagementConfigurationService _configurationService;

        /// <summary>
        /// The reader and writer are resolved when used: the program's reader needs the project factory, which needs this manager.
        /// </summary>
        public ProjectManager(IProjectInitializer projectInitializer, IProjectValidator projectValidator, IServiceLocator serviceLocator,
            IProjectManagementConfigurationService configurationService)
        {
            _projectInitializer = projectInitializer;
            _projectValidator = projectValidator;
            _serviceLocator = serviceLocator;
            _configurationService = configurationService;
        }

        public IEnumerable<IProject> Projects => _projects;

        public IProject ActiveProject { get; private set; }

        public event AsyncEventHandler<ProjectUpdatingCancelEventArgs> ProjectActivationAsync;

        public event AsyncEventHandler<ProjectUpdatedEventArgs> ProjectActivatedAsync;

        public event AsyncEventHandler<ProjectErrorEventArgs> ProjectActivationFailedAsync;

        public event AsyncEventHandler<ProjectEventArgs> ProjectLoadedAsync;

        public event AsyncEventHandler<ProjectErrorEventArgs> ProjectLoadingFailedAsync;

        public event AsyncEventHandler<ProjectCancelEventArgs> ProjectClosingAsync;

        public event AsyncEventHandler<ProjectEventArgs> ProjectClosedAsync;

        public async Task InitializeAsync()
        {
            foreach (string location in await _projectInitializer.GetInitialLocationsAsync())
            {
                await LoadAsync(location);
            }
        }

        /// <summary>
        /// Loading here raises no cancelable event before it starts, unlike Orc.ProjectManagement,
        /// whose manager raises ProjectLoadingAsync first and lets a handler cancel the load.
        /// </summary>
        public async Task<bool> LoadAsync(string location)
        {
            IProject openProject = _projects.FirstOrDefault(p => p.Location == location);
            if (openProject != null)
            {
                return await SetActiveProjectAsync(openProject);
            }

            IProject project;
            try
            {
                if (!await _projectValidator.CanStartLoadingProjectAsync(location))
                {
                    return await FailLoadingAsync(location, new InvalidOperationException($"Project at '{location}' cannot be loaded"), null);
                }

                IValidationContext validationContext = await _projectValidator.ValidateProjectBeforeLoadingAsync(location);
                if (validationContext.HasErrors)
                {
                    return await FailLoadingAsync(location, null, validationContext);
                }

                project = await _serviceLocator.ResolveType<IProjectReader>().ReadAsync(location);
                if (project == null)
                {
                    return await FailLoadingAsync(location, new InvalidOperationException($"No project was read from '{location}'"), null);
                }

                validationContext = await _projectValidator.ValidateProjectAsync(project);
                if (validationContext.HasErrors)
                {
                    return await FailLoadingAsync(location, null, validationContext);
                }
            }
            catch (Exception exception)
            {
                return await FailLoadingAsync(location, exception, null);
            }

            if (_configurationService.GetProjectManagementType() == ProjectManagementType.SingleDocument)
            {
                foreach (IProject other in _projects.ToArray())
                {
                    if (!await CloseAsync(other))
                    {
                        return false;
                    }
                }
            }

            _projects.Add(project);
            await RaiseAsync(ProjectLoadedAsync, new ProjectEventArgs(project));
            return await SetActiveProjectAsync(project);
        }

        /// <summary>
        /// Saving here only calls the registered writer and raises no events, unlike
        /// Orc.ProjectManagement, whose manager raises ProjectSavingAsync before the write and
        /// ProjectSavedAsync or ProjectSavingFailedAsync after it.
        /// </summary>
        public Task<bool> SaveAsync(IProject project, string location = null)
        {
            return _serviceLocator.ResolveType<IProjectWriter>().WriteAsync(project, location ?? project.Location);
        }

        public async Task<bool> CloseAsync(IProject project)
        {
            if (project == null || !_projects.Contains(project))
            {
                return false;
            }

            var closingEventArgs = new ProjectCancelEventArgs(project);
            await RaiseAsync(ProjectClosingAsync, closingEventArgs);
            if (closingEventArgs.Cancel)
            {
                return false;
            }

            _projects.Remove(project);
            if (ActiveProject == project)
            {
                await SetActiveProjectAsync(_projects.LastOrDefault());
            }

            await RaiseAsync(ProjectClosedAsync, new ProjectEventArgs(project));
            return true;
        }

        public async Task<bool> SetActiveProjectAsync(IProject project)
        {
            IProject oldProject = ActiveProject;
            if (oldProject == project)
            {
                return true;
            }

            try
            {
                var activationEventArgs = new ProjectUpdatingCancelEventArgs(oldProject, project);
                await RaiseAsync(ProjectActivationAsync, activationEventArgs);
                if (activationEventArgs.Cancel)
                {
                    return false;
                }

                ActiveProject = project;
                await RaiseAsync(ProjectActivatedAsync, new ProjectUpdatedEventArgs(oldProject, project));
                return true;
            }
            catch (Exception exception)
            {
                await RaiseAsync(ProjectActivationFailedAsync, new ProjectErrorEventArgs(project?.Location, exception));
                return false;
            }
        }

        private async Task<bool> FailLoadingAsync(string location, Exception exception, IValidationContext validationContext)
        {
            await RaiseAsync(ProjectLoadingFailedAsync, new ProjectErrorEventArgs(location, exception, validationContext));
            return false;
        }

        /// <summary>Runs the handlers one after another, each awaited before the next.</summary>
        private async Task RaiseAsync<TEventArgs>(AsyncEventHandler<TEventArgs> handler, TEventArgs eventArgs)
            where TEventArgs : EventArgs
        {
            if (handler == null)
            {
                return;
            }

            foreach (AsyncEventHandler<TEventArgs> subscriber in handler.GetInvocationList().Cast<AsyncEventHandler<TEventArgs>>())
            {
                await subscriber(this, eventArgs);
            }
        }
    }
}
