// Stand-in for Orc.ProjectManagement's IProjectManager (the package is not served).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Orc.ProjectManagement
{
    public interface IProjectManager
    {
        IEnumerable<IProject> Projects { get; }

        IProject ActiveProject { get; }

        /// <summary>Raised before the active project changes; a handler can cancel the change.</summary>
        event AsyncEventHandler<ProjectUpdatingCancelEventArgs> ProjectActivationAsync;

        event AsyncEventHandler<ProjectUpdatedEventArgs> ProjectActivatedAsync;

        event AsyncEventHandler<ProjectErrorEventArgs> ProjectActivationFailedAsync;

        event AsyncEventHandler<ProjectEventArgs> ProjectLoadedAsync;

        event AsyncEventHandler<ProjectErrorEventArgs> ProjectLoadingFailedAsync;

        /// <summary>Raised before a project closes; a handler can cancel the close.</summary>
        event AsyncEventHandler<ProjectCancelEventArgs> ProjectClosingAsync;

        event AsyncEventHandler<ProjectEventArgs> ProjectClosedAsync;

        /// <summary>Loads every location the <see cref="IProjectInitializer"/> gives.</summary>
        Task InitializeAsync();

        Task<bool> LoadAsync(string location);

        Task<bool> SaveAsync(IProject project, string location = null);

        Task<bool> CloseAsync(IProject project);

        Task<bool> SetActiveProjectAsync(IProject project);
    }
}
