/*
 * Drives Canon still capture through the low-level camera wrapper: each shot sets the save target
 * and capacity, reads the current image quality, and creates a ShootPhotosCommand that camera
 * events then feed. The command sits in a field shared with the two camera event handlers.
 * DownloadReady frames are downloaded, given an image format from their file type and added to it,
 * and shutter-button property changes signal the shutter closed. ShootPhotos awaits the command
 * and returns the image set, while BeginShootPhotos hands the running command back to the caller.
 * Image quality changes reported by the camera are re-read and passed on through
 * ImageSetFormatChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OneOf;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    internal class CanonPhotoShootingProvider : CanonCameraApiComponentBase, IPhotoShootingProvider
    {
        /// <summary>
        /// Fixed list of quality values offered to callers: the six JPEG size and quality pairs,
        /// the three raw kinds, and every raw kind paired with every JPEG pair, 27 in all; it is
        /// built once and never read from the camera.
        /// </summary>
        private readonly ICameraImageSetFormat[] _availableImageSetFormats;
        /// <summary>
        /// Command currently receiving frames; both event handlers read it, and each shot replaces
        /// it. Null until the first shot.
        /// </summary>
        private ShootPhotosCommand? _activeCommand;

        public CanonPhotoShootingProvider(CanonCameraLowLevelApi camera) : base(camera)
        {
            _availableImageSetFormats = new ICameraImageSetFormat[]
            {
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.LJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.LJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.RAW),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MRAW),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SRAW),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.RAWLJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.RAWLJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.RAWMJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.RAWMJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.RAWSJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.RAWSJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MRAWLJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MRAWLJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MRAWMJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MRAWMJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MRAWSJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.MRAWSJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SRAWLJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SRAWLJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SRAWMJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SRAWMJNormal),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SRAWSJFine),
                CanonCameraImageSetFormat.GetFormat(CanonNative.ImageQuality.SRAWSJNormal)
            };
            // Subscribed here and removed in Dispose, so the handlers run for the whole life of
            // this provider.
            camera.DownloadReady += CameraOnDownloadReady;
            camera.PropertyChanged += CameraOnPropertyChanged;
        }

        public event TypedEventHandler<IPhotoShootingProvider, ICameraImageSetFormat>? ImageSetFormatChanged;

        public IEnumerable<ICameraImageSetFormat> AvailableImageSetFormats => _availableImageSetFormats;

        public CameraSaveMedia SaveMedia { get; set; }

        public void Dispose()
        {
            Camera.DownloadReady -= CameraOnDownloadReady;
            Camera.PropertyChanged -= CameraOnPropertyChanged;

            _activeCommand?.Dispose();
        }

        public async Task<CameraImageSet> ShootPhotos()
        {
            // Camera-only storage is refused before any setting is sent to the camera.
            if (this.SaveMedia == CameraSaveMedia.Camera)
            {
                throw new ArgumentException($"{nameof(CameraSaveMedia)}.{nameof(CameraSaveMedia.Camera)} is not supported for Canon, " +
                                            $"please use {nameof(CameraSaveMedia.Host)} or {nameof(CameraSaveMedia.Both)} instead.");
            }

            // Maps the public choice to the SDK save target; a value outside the enum falls back
            // to host.
            var saveTo = this.SaveMedia switch
            {
                CameraSaveMedia.Host => CanonNative.EdsSaveTo.Host,
                CameraSaveMedia.Camera =>  CanonNative.EdsSaveTo.Camera,
                CameraSaveMedia.Both =>  CanonNative.EdsSaveTo.Both,
                _ => CanonNative.EdsSaveTo.Host
            };

            // The save target and capacity are sent again on every shot, before capture, so the
            // camera follows the SaveMedia value at the time of this call.
            await this.Camera
                .SetSetting(CanonNativeEnums.PropertyType.SaveTo, (int)saveTo)
                .ConfigureAwait(false);

            await this.Camera
                .SetCapacity(4096, int.MaxValue)
                .ConfigureAwait(false);

            // The command is built from the quality the camera reports now rather than a stored
            // value, so a change made on the camera body is picked up.
            var format = await GetImageSetFormat().ConfigureAwait(false);

            // The field is assigned before Capture so that a DownloadReady arriving during capture
            // finds a command instead of null and is not dropped; the using disposes the command
            // after the image set is built, and also when capture or waiting throws.
            using (_activeCommand = new ShootPhotosCommand(format))
            {
                await Camera.Capture().ConfigureAwait(false);
                await _activeCommand.WaitFinishAsync().ConfigureAwait(false);
                return _activeCommand.CreateCameraImageSet();
            }
        }

        /// <summary>
        /// Same preparation as ShootPhotos, but it returns right after Capture without waiting;
        /// this method does not dispose the returned command, which stays in the field until the
        /// next shot replaces it.
        /// </summary>
        public async Task<IShootPhotosCommand> BeginShootPhotos()
        {
            if (this.SaveMedia == CameraSaveMedia.Camera)
            {
                throw new ArgumentException($"{nameof(CameraSaveMedia)}.{nameof(CameraSaveMedia.Camera)} is not supported for Canon, " +
                                            $"please use {nameof(CameraSaveMedia.Host)} or {nameof(CameraSaveMedia.Both)} instead.");
            }

            var saveTo = SaveMedia switch
            {
                CameraSaveMedia.Host => CanonNative.EdsSaveTo.Host,
                CameraSaveMedia.Camera =>  CanonNative.EdsSaveTo.Camera,
                CameraSaveMedia.Both =>  CanonNative.EdsSaveTo.Both,
                _ => CanonNative.EdsSaveTo.Host
            };
            await Camera
                .SetSetting(CanonNativeEnums.PropertyType.SaveTo, (int)saveTo)
                .ConfigureAwait(false);

            await this.Camera
                .SetCapacity(4096, int.MaxValue)
                .ConfigureAwait(false);


            var format = await GetImageSetFormat()
                .ConfigureAwait(false);

            _activeCommand = new ShootPhotosCommand(format);
            await Camera.Capture().ConfigureAwait(false);
            return _activeCommand;
        }

        /// <summary>
        /// Only the SDK autofocus-failure code becomes CannotFocus; every other CanonException is
        /// rethrown, and other exception types are not caught at all.
        /// </summary>
        public async Task<TriggerAfResult> TriggerAf()
        {
            try
            {
                await this.Camera.TriggerAf().ConfigureAwait(false);
                return TriggerAfResult.Success;
            }
            catch (CanonException e)
            {
                if (e.ErrorCode == CanonNativeEnums.EdsErrorCode.TakePictureAfNg)
                {
                    return TriggerAfResult.CannotFocus;
                }

                throw;
            }
        }

        /// <summary>
        /// Not async, so a non-Canon format throws at call time instead of returning a faulted
        /// task; a Canon format is sent as the integer of its ImageQuality value.
        /// </summary>
        public Task SetImageSetFormat(ICameraImageSetFormat format)
        {
            if (format is CanonCameraImageSetFormat canonFormat)
            {
                return Camera.SetSetting(CanonNativeEnums.PropertyType.ImageQuality, (int)canonFormat.ImageQuality);
            }
            else
            {
                throw new InvalidCameraPropertyValueException($"Format should be of type \"{nameof(CanonCameraImageSetFormat)}\"");
            }
        }

        /// <summary>
        /// The camera reports quality as an unsigned integer, which is cast straight to the quality
        /// enum before GetFormat turns it into a format value.
        /// </summary>
        public async Task<ICameraImageSetFormat> GetImageSetFormat()
        {
            var imageQuality = await this.Camera
                .GetUInt32Setting(CanonNativeEnums.PropertyType.ImageQuality)
                .ConfigureAwait(false);
            return CanonCameraImageSetFormat.GetFormat((CanonNative.ImageQuality)imageQuality);
        }

        /// <summary>
        /// The event carries only the property type, so an ImageQuality change is re-read from the
        /// camera; a shutter-button change tells the active command, if any, that the shutter
        /// closed. Other properties are ignored.
        /// </summary>
        private async Task CameraOnPropertyChanged(CanonCameraLowLevelApi sender, CanonNativeEnums.PropertyType propertyType)
        {
            switch (propertyType)
            {
                case CanonNativeEnums.PropertyType.ImageQuality:
                    var format = await GetImageSetFormat().ConfigureAwait(false);
                    ImageSetFormatChanged?.Invoke(this, format);
                    break;

                case CanonNativeEnums.PropertyType.Evfshutterbutton:
                    _activeCommand?.SignalShutterClosed();
                    break;
            }
        }

        /// <summary>
        /// Handling event coming from the camera when an image is ready to be downloaded
        /// </summary>
        private async Task CameraOnDownloadReady(CanonCameraLowLevelApi sender, DownloadInfo info)
        {
            if(_activeCommand == null || _activeCommand.IsFinished())
            {
                // download event is triggered even for multi image shooting when shutter is closed
                // copy downloaded frames to host only on multiframe shooting
                return;
            }

            try
            {
                // Every downloaded frame also signals the shutter closed, so the command sees it
                // even when no shutter-button property change arrives.
                _activeCommand.SignalShutterClosed();

                var stream = await sender.DownloadFile(info).ConfigureAwait(false);

                // Only JPEG and the three Canon raw types are accepted; any other type throws into
                // the catch below, which disposes the camera.
                IImageFormat format = info.Type switch
                {
                    ImageType.Jpg => GeneralImageFormat.Jpeg,
                    ImageType.Crw => RawImageFormat.CanonCRW,
                    ImageType.Cr2 => RawImageFormat.CanonCR2,
                    ImageType.Cr3 => RawImageFormat.CanonCR3,
                    _ => throw new ArgumentOutOfRangeException()
                };
                _activeCommand.ImageNameFromCamera = info.FileName;
                _activeCommand.AddCameraImage(new CameraImage(stream, format));
            }
            catch (Exception e)
            {
                // Any failure in the download path is logged, and the whole camera is disposed,
                // not only the command.
                Log.Error(e, "Error while handling Canon DownloadReady event, disposing camera");
                // handle in background to prevent deadlock if dispose is slow
                Task.Run(() => Camera.Dispose()).Forget();
            }
        }
    }
}
