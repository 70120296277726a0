using System;
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces
{
    /// <summary>
    /// The preview cache subscribes to both events, so both must fire for cached images to be
    /// invalidated.
    /// </summary>
    public interface IProjectFilesWatcherService : IDisposable
    {
        event TypedEventHandler<IProjectFilesWatcherService, ProjectFileChangedEventArgs> ProjectFileChanged;

        event TypedEventHandler<IProjectFilesWatcherService, ProjectFileChangedEventArgs> ProjectFileDeleted;
    }
}
