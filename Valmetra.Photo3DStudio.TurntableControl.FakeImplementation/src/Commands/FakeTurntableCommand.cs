/*
 * Stands in for a turntable command that finishes on a timer rather than on device feedback. The
 * int constructor stores a wait time in milliseconds. WaitFinishAsync sleeps for that long, or 10
 * ms when the wait time is zero or less, and then sets the status to Success.
 * WaitEnterProcessingStateAsync sleeps 10 ms and sets Processing. Every status change goes through
 * the private setter, which signals the matching reset event, raises StatusChanged and logs the
 * change.
 */
using System.Threading;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Exception = System.Exception;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation.Commands
{
    public sealed class FakeTurntableCommand : ITurntableCommand
    {
        /// <summary>
        /// Leaves the wait time at 0, so WaitFinishAsync completes after the 10 ms fallback.
        /// </summary>
        public FakeTurntableCommand()
        {
            this._enteringProcessingEvent = new ManualResetEventSlim(false);
            this._finishEvent = new ManualResetEventSlim(false);
        }

        public FakeTurntableCommand(int time)
        {
            this._waitTime = time;
            this._status = TurntableCommandStatus.NotRun;
            this._enteringProcessingEvent = new ManualResetEventSlim(false);
            this._finishEvent = new ManualResetEventSlim(false);
        }

        public void Dispose()
        {
        }

        public event TypedEventHandler<ITurntableCommand, TurntableCommandStatus> StatusChanged;

        public TurntableCommandStatus Status
        {
            get
            {
                return this._status;
            }
            private set
            {
                this._status = value;

                // Processing signals the entering event, and any status that IsFinished reports as
                // finished signals the finish event instead. Subscribers are notified only after
                // the event is set.
                if (value == TurntableCommandStatus.Processing)
                {
                    this._enteringProcessingEvent.Set();
                }
                else if (this.IsFinished())
                {
                    this._finishEvent.Set();
                }

                this.StatusChanged?.Invoke(this, value);
                Serilog.Log.Information("Command {Command} status changed to {Status}", this, this._status);
            }
        }

        public async Task WaitEnterProcessingStateAsync()
        {
            await Task.Delay(10).ConfigureAwait(false);
            this.Status = TurntableCommandStatus.Processing;
        }

        public async Task WaitFinishAsync()
        {
            if (this._waitTime > 0)
            {
                await Task.Delay(this._waitTime).ConfigureAwait(false);
            }
            else
            {
                await Task.Delay(10).ConfigureAwait(false);
            }
            this.Status = TurntableCommandStatus.Success;
        }

        private readonly ManualResetEventSlim _enteringProcessingEvent;
        private readonly ManualResetEventSlim _finishEvent;
        private TurntableCommandStatus _status;
        private readonly int _waitTime;
    }
}
