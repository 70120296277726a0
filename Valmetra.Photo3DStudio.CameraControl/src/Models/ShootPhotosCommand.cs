/*
 * Tracks a multi-frame shot through Shooting, then DownloadingFrames, then Success or Aborted. The
 * private Status setter is the single place that completes the two task sources.
 * WaitStartDownloadingFrames and WaitFinishAsync await those tasks and then throw if the command
 * was aborted. AddCameraImage collects frames and finishes the command automatically when the
 * count matches the format, except for Nikon formats, which need SignalFinish.
 * CreateCameraImageSet packages the collected frames with the camera file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Nikon;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    internal class ShootPhotosCommand : IShootPhotosCommand
    {
        /// <summary>
        /// Released when the shutter closes, or when the command finishes first, so waiters never
        /// hang.
        /// </summary>
        private readonly TaskCompletionSource<object> _startDownloadingFramesTcs;
        private readonly TaskCompletionSource<object> _finishTcs;
        private readonly ICameraImageSetFormat _imageSetFormat;
        private ShootPhotosCommandStatus _status;

        public ShootPhotosCommand(ICameraImageSetFormat imageSetFormat)
        {
            _imageSetFormat = imageSetFormat;
            _startDownloadingFramesTcs = new TaskCompletionSource<object>();
            _finishTcs = new TaskCompletionSource<object>();
            ResultImages = new List<CameraImage>();

            _status = ShootPhotosCommandStatus.Shooting;
        }
        
        public List<CameraImage> ResultImages { get; }
        public string ImageNameFromCamera { get; set; }

        public ShootPhotosCommandStatus Status
        {
            get => _status;
            private set
            {
                _status = value;
                // Reached once at most, because only SignalShutterClosed sets this status and only
                // from Shooting.
                if (value == ShootPhotosCommandStatus.DownloadingFrames)
                    _startDownloadingFramesTcs.SetResult(null);

                if (this.IsFinished())
                {
                    // TrySetResult is used because this task is already complete when the command
                    // finishes after DownloadingFrames. Otherwise it releases waiters that started
                    // before the shutter closed.
                    _startDownloadingFramesTcs.TrySetResult(null);
                    // Plain SetResult would throw if called twice. Every path into a finished
                    // status checks IsFinished first.
                    _finishTcs.SetResult(null);
                }

                Log.Information("Command {Command} status changed to {Status}", this, _status);
            }
        }

        public void AddCameraImage(CameraImage cameraImage)
        {
            ResultImages.Add(cameraImage);

            // Example: with ImagesCount 2, the second image sets Success and releases both waits.
            // For a Nikon format the count is ignored, and the command stays open until
            // SignalFinish.
            if (ResultImages.Count == _imageSetFormat.ImagesCount && !(_imageSetFormat is NikonCameraImageSetFormat) && !this.IsFinished())
                Status = ShootPhotosCommandStatus.Success;
        }

        public async Task WaitStartDownloadingFrames()
        {
            await _startDownloadingFramesTcs.Task.ConfigureAwait(false);
            // Await completion alone does not mean success, so the status is checked afterwards
            // and an aborted command throws here.
            ThrowIfFailed();
        }

        public async Task WaitFinishAsync()
        {
            await _finishTcs.Task.ConfigureAwait(false);
            ThrowIfFailed();
        }

        public CameraImageSet CreateCameraImageSet()
        {
            // Only the file name without directory or extension is kept; for example,
            // "DSC_0001.NEF" becomes "DSC_0001".
            return new CameraImageSet(ResultImages, _imageSetFormat, Path.GetFileNameWithoutExtension(ImageNameFromCamera));
        }

        public void Dispose()
        {
            // Disposing an unfinished command aborts it, which releases any awaiters with an
            // exception.
            if (!this.IsFinished())
                Abort();
        }

        internal void SignalShutterClosed()
        {
            // Ignored unless the command is still Shooting, so repeated or late shutter signals do
            // nothing.
            if (Status == ShootPhotosCommandStatus.Shooting)
                Status = ShootPhotosCommandStatus.DownloadingFrames;
        }

        internal void SignalFinish()
        {
            // The guard makes repeated calls and calls after an automatic finish or an abort
            // harmless.
            if (!this.IsFinished())
                Status = ShootPhotosCommandStatus.Success;
        }

        private void Abort()
        {
            Status = ShootPhotosCommandStatus.Aborted;
        }

        private void ThrowIfFailed()
        {
            // A new exception is created and logged on each call, so every awaiter of an aborted
            // command gets its own instance.
            if (Status != ShootPhotosCommandStatus.Aborted)
                return;

            var ex = new CameraCommandFailedException("Camera command failed");
            Log.Error(ex, "Camera command {Command} failed", this);
            throw ex;
        }
    }
}
