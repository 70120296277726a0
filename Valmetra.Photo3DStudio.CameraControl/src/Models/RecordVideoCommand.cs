/*
 * Tracks one video recording. It starts as Recording. SignalFinish sets Success and completes
 * WaitFinishAsync with the video. Abort sets Aborted and faults the task with a
 * CameraCommandFailedException that wraps the cause. Dispose aborts a command that has not
 * finished, so awaiters are released with an exception.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    internal class RecordVideoCommand : IRecordVideoCommand
    {
        /// <summary>
        /// Completed at most once. A second SetResult or SetException throws, so exactly one of
        /// SignalFinish or Abort may complete it.
        /// </summary>
        private readonly TaskCompletionSource<CameraVideo> _finishTcs;
        private RecordVideoCommandStatus _status;

        public RecordVideoCommand()
        {
            _finishTcs = new TaskCompletionSource<CameraVideo>();

            _status = RecordVideoCommandStatus.Recording;
        }

        public RecordVideoCommandStatus Status
        {
            get => _status;
            private set
            {
                _status = value;
                // Every status change is logged, including repeated settings of the same value.
                Log.Information("Command {Command} status changed to {Status}", this, _status);
            }
        }

        public Task<CameraVideo> WaitFinishAsync()
        {
            return _finishTcs.Task;
        }

        public void Dispose()
        {
            if (!this.IsFinished())
                Abort();
        }

        internal void SignalStartedDownloading()
        {
            // Sets Success without completing the task. After this call, IsFinished is true and
            // Dispose no longer aborts.
            Status = RecordVideoCommandStatus.Success;
        }

        internal void SignalFinish(CameraVideo video)
        {
            Status = RecordVideoCommandStatus.Success;
            _finishTcs.SetResult(video);
        }

        internal void Abort(Exception? innerException = null)
        {
            Status = RecordVideoCommandStatus.Aborted;
            // The cause, if any, becomes the inner exception, so awaiters see a single exception
            // type.
            var ex = new CameraCommandFailedException("Camera command failed", innerException);
            Log.Error(ex, "Camera command {Command} failed", this);
            _finishTcs.SetException(ex);
        }
    }
}
