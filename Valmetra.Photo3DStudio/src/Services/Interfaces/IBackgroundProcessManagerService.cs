/*
 * Contract holding the background processes in an observable collection views can bind to, with
 * adding and a check for a process of a given type.
 */
using System.Collections.ObjectModel;
using Valmetra.Photo3DStudio.Core.Models;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IBackgroundProcessManagerService
    {
        ObservableCollection<BackgroundProcessBase> BackgroundProcesses { get; }

        void AddProcess(BackgroundProcessBase process);

        bool HasBackgroundProcessOfType<TProcess>()
            where TProcess : BackgroundProcessBase;
    }
}
