/*
 * Tracks one shooting operation through Shooting, DownloadingFrames, then Success or Aborted, and
 * releases waiting callers through two task completion sources. Camera-side code calls
 * SignalShutterClosed, AddCameraImage and SignalFinish. Callers await WaitStartDownloadingFrames
 * and WaitFinishAsync, which throw CameraCommandFailedException if the command ended Aborted.
 * Non-Nikon formats finish on their own once enough images arrive, while Nikon formats need
 * SignalFinish. Disposing an unfinished command aborts it.
 */
namespace Valmetra.Photo3DStudio.CameraControl
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Exceptions;
    using Interfaces;

    using Models;
    using Nikon;
    using Serilog;

    internal class ShootPhotosCommand : ICameraCommand
    {
        /// <summary>
        /// Completed on entering DownloadingFrames, or on finishing if shooting ends without that
        /// phase.
        /// </summary>
        private readonly TaskCompletionSource<object> _startDownloadingFramesTcs;
        private readonly TaskCompletionSource<object> _finishTcs;
        private readonly ICameraImageSetFormat _imageSetFormat;
        private CameraCommandStatus _status;

        public ShootPhotosCommand(ICameraImageSetFormat imageSetFormat)
        {
            _imageSetFormat = imageSetFormat;
            _startDownloadingFramesTcs = new TaskCompletionSource<object>();
            _finishTcs = new TaskCompletionSource<object>();
            ResultImages = new List<CameraImage>();
            _status = CameraCommandStatus.Shooting;
        }

        public List<CameraImage> ResultImages { get; }

        public string ImageNameFromCamera { get; set; }

        private bool IsFinished()
        {
            return _status == CameraCommandStatus.Success || _status == CameraCommandStatus.Aborted;
        }

        public CameraCommandStatus Status
        {
            get { return _status; }
            private set
            {
                _status = value;

                // if waiting for start download frames and see downoadingFrames status - finish waiting
                if (value == CameraCommandStatus.DownloadingFrames)
                    _startDownloadingFramesTcs.SetResult(null);

                // Entering Success or Aborted completes both tasks, using TrySetResult for the
                // first because DownloadingFrames may already have completed it.
                if (IsFinished())
                {
                    // unblock waiting to download frames if waiting and status is not downloading
                    _startDownloadingFramesTcs.TrySetResult(null);

                    _finishTcs.SetResult(null);
                }

                Log.Information("Command {Command} status changed to {Status}", this, _status);
            }
        }

        public void AddCameraImage(CameraImage cameraImage)
        {
            ResultImages.Add(cameraImage);
            // With ImagesCount 3, the third image sets Success for non-Nikon formats, while Nikon
            // keeps waiting for SignalFinish.
            if (ResultImages.Count == _imageSetFormat.ImagesCount && !(_imageSetFormat is NikonCameraImageSetFormat))//For Nikon cameras we have to wait additionaly for setting status
                Status = CameraCommandStatus.Success;
        }

        public async Task WaitStartDownloadingFrames()
        {
            await _startDownloadingFramesTcs.Task.ConfigureAwait(false);
            ThrowIfFailed();
        }

        public async Task WaitFinishAsync()
        {
            await _finishTcs.Task.ConfigureAwait(false);
            ThrowIfFailed();
        }

        public CameraImageSet CreateCameraImageSet()
        {
            // Keeps only the base name, so "DSC_0001.JPG" becomes "DSC_0001".
            return new CameraImageSet(ResultImages, _imageSetFormat, Path.GetFileNameWithoutExtension(ImageNameFromCamera));
        }

        public void Dispose()
        {
            // Aborting completes both tasks, so pending waiters get the exception instead of
            // waiting forever.
            if (!IsFinished())
                Abort();
        }

        internal void SignalShutterClosed()
        {
            // Only the first signal during Shooting changes state, and later ones are ignored.
            if (Status == CameraCommandStatus.Shooting)
                Status = CameraCommandStatus.DownloadingFrames;
        }

        internal void SignalFinish()
        {
            Status = CameraCommandStatus.Success;
        }

        void Abort()
        {
            Status = CameraCommandStatus.Aborted;
        }

        private void ThrowIfFailed()
        {
            // Only Aborted counts as failure, so Success or a still-running state returns
            // normally.
            if (Status != CameraCommandStatus.Aborted)
                return;

            var exception = new CameraCommandFailedException("Camera command failed");

            Log.Error(exception, "Camera command {Command} failed", this);

            throw exception;
        }
    }
}
