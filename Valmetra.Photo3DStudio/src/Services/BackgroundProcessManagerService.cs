/*
 * Tracks running background processes in an observable collection, adding and removing them
 * through the dispatcher so bound views see changes on the dispatcher thread. A process enters
 * when registered and leaves through a continuation on its Task.
 */
using Catel.Services;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Services
{
    internal class BackgroundProcessManagerService : IBackgroundProcessManagerService
    {
        private readonly IDispatcherService _dispatcherService;

        public BackgroundProcessManagerService(IDispatcherService dispatcherService)
        {
            _dispatcherService = dispatcherService;
            BackgroundProcesses = new ObservableCollection<BackgroundProcessBase>();
        }

        public ObservableCollection<BackgroundProcessBase> BackgroundProcesses { get; }

        public void AddProcess(BackgroundProcessBase process)
        {
            _dispatcherService.Invoke(() =>
            {
                // Registering the same instance twice throws instead of listing it twice.
                if (BackgroundProcesses.Contains(process))
                {
                    throw new InvalidOperationException("Background process already tracked");
                }

                BackgroundProcesses.Add(process);
            });
            
            // ContinueWith without options runs on success, fault or cancellation alike, so every
            // finished process is removed.
            process.Task.ContinueWith(t =>
            {
                _dispatcherService.Invoke(() => { BackgroundProcesses.Remove(process); });
            });
        }

        public bool HasBackgroundProcessOfType<TProcess>()
            where TProcess : BackgroundProcessBase
        {
            // Reads the collection on the calling thread rather than through the dispatcher.
            return BackgroundProcesses.Any(bp => bp is TProcess);
        }
    }
}
