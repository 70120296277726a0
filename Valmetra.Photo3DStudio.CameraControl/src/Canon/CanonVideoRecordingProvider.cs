using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    /// <summary>
    /// Turns the camera's movie state into VideoRecordingStatus and hands the recorded movie back
    /// once the camera offers it for download.
    /// </summary>
    internal class CanonVideoRecordingProvider : CanonCameraApiComponentBase, IVideoRecordingProvider
    {
        /// <summary>
        /// Set when recording begins and never cleared, so a download event after the video is
        /// finished is told apart by IsFinished rather than by null.
        /// </summary>
        private RecordVideoCommand? _activeCommand;

        /// <summary>
        /// Subscribes to camera events for the provider's whole lifetime; Dispose must be called to
        /// unsubscribe them.
        /// </summary>
        public CanonVideoRecordingProvider(CanonCameraLowLevelApi camera) : base(camera)
        {
            camera.DownloadReady += CameraOnDownloadReady;
            camera.PropertyChanged += CameraOnPropertyChanged;
        }

        public event TypedEventHandler<IVideoRecordingProvider, VideoRecordingStatus>? RecordingStatusChanged;

        public void Dispose()
        {
            Camera.DownloadReady -= CameraOnDownloadReady;
            Camera.PropertyChanged -= CameraOnPropertyChanged;
            _activeCommand?.Dispose();
        }

        public async Task<VideoRecordingStatus> GetStatus()
        {
            var recordingStatus = await Camera.GetRecordingStatus().ConfigureAwait(false);
            // Any native movie state outside these three throws rather than mapping to a default,
            // so a new state shows up as an error.
            return recordingStatus switch
            {
                CanonNativeEnums.Recording.Disable => VideoRecordingStatus.NotReadyOrNotSupported,
                CanonNativeEnums.Recording.Enable => VideoRecordingStatus.Ready,
                CanonNativeEnums.Recording.MovieShootingIsUnderway => VideoRecordingStatus.Recording,
                _ => throw new ArgumentOutOfRangeException(nameof(recordingStatus))
            };
        }

        public async Task BeginRecordingVideo()
        {
            switch (await this.GetStatus().ConfigureAwait(false))
            {
                case VideoRecordingStatus.NotReadyOrNotSupported:
                    throw new InvalidOperationException("Camera is not ready to record video");
                case VideoRecordingStatus.Recording:
                    throw new InvalidOperationException("Video is already recording");
                case VideoRecordingStatus.Ready:
                    // The command is created before recording starts so that a DownloadReady event
                    // arriving soon after the stop has a command to complete.
                    _activeCommand = new RecordVideoCommand();
                    await Camera.BeginRecordingVideo().ConfigureAwait(false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public async Task<CameraVideo> StopAndDownloadVideo()
        {
            var status = await this.GetStatus().ConfigureAwait(false);
            if (status != VideoRecordingStatus.Recording)
            {
                throw new InvalidOperationException("Cannot stop video: recording is not active");
            }

            if (_activeCommand == null || _activeCommand.IsFinished())
            {
                // Recording may have been started elsewhere, so no command awaits this video yet.
                _activeCommand = new RecordVideoCommand();
            }

            await Camera.StopRecordingVideo().ConfigureAwait(false);
            // Waits until CameraOnDownloadReady signals the downloaded video; the command is
            // ensured above before recording stops.
            return await _activeCommand!.WaitFinishAsync().ConfigureAwait(false);
        }

        private async Task CameraOnPropertyChanged(CanonCameraLowLevelApi sender, CanonNativeEnums.PropertyType propertyType)
        {
            // Only the movie status property is relevant here; the new status is read from the
            // camera again rather than taken from the event.
            if (propertyType == CanonNativeEnums.PropertyType.MovieStatus)
            {
                var status = await GetStatus().ConfigureAwait(false);
                RecordingStatusChanged?.Invoke(this, status);
            }
        }

        /// <summary>
        /// Handling event coming from the camera when an image is ready to be downloaded
        /// </summary>
        private async Task CameraOnDownloadReady(CanonCameraLowLevelApi sender, DownloadInfo info)
        {
            if (_activeCommand == null || _activeCommand.IsFinished())
            {
                // download event is triggered even if no video was just recorded, if the SDK decides to download it
                return;
            }

            // Signalled before the download so that waiters can see the Downloading state while
            // the file transfers. A failed download fails the command, so the waiter gets the error.
            _activeCommand.SignalStartedDownloading();
            try
            {
                var stream = await sender.DownloadFile(info).ConfigureAwait(false);
                var video = new CameraVideo(stream, info.FileName);
                _activeCommand.SignalFinish(video);
            }
            catch (Exception e)
            {
                _activeCommand.Abort(e);
            }
        }
    }
}
