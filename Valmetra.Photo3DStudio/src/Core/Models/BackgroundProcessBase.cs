/*
 * Base for long-running work that exposes Progress and CurrentStatus and can be cancelled. Start
 * runs the subclass's OnExecuteAsync on the thread pool and registers the process with the manager
 * service. CancelAsync signals the shared token, lets the subclass react through OnCancel, then
 * waits for the task to end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Catel.Data;
using Catel.IoC;
using Catel.Services;

using Valmetra.Photo3DStudio.Services.Interfaces;

using Serilog;

namespace Valmetra.Photo3DStudio.Core.Models
{
    public abstract class BackgroundProcessBase : ModelBase
    {
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        protected BackgroundProcessBase()
        {
            IsUserCancellable = true;
        }

        public Task Task { get; private set; }

        public double Progress { get; protected set; }

        public string CurrentStatus { get; protected set; }

        protected CancellationToken CancellationToken => _cancellationTokenSource.Token;

        public bool IsUserCancellable { get; protected set; }

        public async Task CancelAsync()
        {
            try
            {
                _cancellationTokenSource.Cancel();
                OnCancel();

                // CancelAsync returns only after execution stops. Any exception from the task,
                // including one raised by cancellation, is caught below, logged and shown to the
                // user.
                await Task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during background process cancellation");
                await this.GetDependencyResolver().Resolve<IMessageService>().ShowErrorAsync(ex).ConfigureAwait(false);
            }
        }

        protected internal void Start()
        {
            // The token passed to Task.Run only prevents the start if cancellation has already
            // been requested. Subclasses must check CancellationToken to stop partway through a
            // run.
            Task = Task.Run(OnExecuteAsync, CancellationToken);
            this.GetDependencyResolver().Resolve<IBackgroundProcessManagerService>().AddProcess(this);
        }

        protected abstract Task OnExecuteAsync();

        protected virtual void OnCancel()
        {
        }
    }
}
