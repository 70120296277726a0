/*
 * Takes photos on a Nikon camera and manages its image set format, which maps to the camera's
 * compression level. Capture is event driven: ShootPhotos or BeginShootPhotos sets where images
 * are saved, refreshes the current format, stores a ShootPhotosCommand in _activeCommand and calls
 * Capture. The ImageReady handler adds each image to that command, and CaptureComplete signals
 * that it is finished. InitializeAvailableImageSetFormats must run before format lookups;
 * CapabilityValueChanged re-reads the format to raise ImageSetFormatChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nikon;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Nikon.Extensions;
using Valmetra.Photo3DStudio.Common;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon
{
    public class NikonPhotoShootingProvider : NikonCameraApiComponentBase, IPhotoShootingProvider
    {
        /// <summary>
        /// Empty until InitializeAvailableImageSetFormats fills it, so lookups by EnumIndex before
        /// then find nothing.
        /// </summary>
        private readonly List<NikonCameraImageSetFormat> _availableFormats;
        /// <summary>
        /// The command that image and completion events report to; while it is null those events
        /// are ignored.
        /// </summary>
        private ShootPhotosCommand _activeCommand;
        /// <summary>
        /// Format used to classify non-raw images as TIFF or JPEG; set by GetImageSetFormat and
        /// SetImageSetFormat.
        /// </summary>
        private NikonCameraImageSetFormat _currentImageSetFormat;

        public NikonPhotoShootingProvider(NikonDevice camera) : base(camera)
        {
            camera.CaptureComplete += CameraOnCaptureComplete;
            camera.ImageReady += CameraOnImageReady;
            _availableFormats = new List<NikonCameraImageSetFormat>();
            camera.CapabilityValueChanged += CameraOnCapabilityValueChanged;
        }

        public event TypedEventHandler<IPhotoShootingProvider, ICameraImageSetFormat> ImageSetFormatChanged;

        public IEnumerable<ICameraImageSetFormat> AvailableImageSetFormats => _availableFormats;

        public CameraSaveMedia SaveMedia { get; set; }

        public async Task InitializeAvailableImageSetFormats()
        {
            await Camera.GetEnumAsync(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel)
                .ConfigureAwait(false);
            var nikEnum = Camera.GetEnum(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel);
            for (int i = 0; i < nikEnum.Length; i++)
            {
                // Names containing a plus count as two images per shot, so "A+B" gives ImagesCount
                // 2 and "A" gives 1. Running this method again appends a second copy of every
                // entry.
                var formatName = (string)nikEnum[i];
                var numOfImages = formatName.Contains("+") ? 2 : 1;
                _availableFormats.Add(new NikonCameraImageSetFormat(i, formatName, numOfImages));
            }
        }


        public void Dispose()
        {
            Camera.ImageReady -= CameraOnImageReady;
            Camera.CaptureComplete -= CameraOnCaptureComplete;
            _activeCommand?.Dispose();
        }

        public async Task<CameraImageSet> ShootPhotos()
        {
            // Host and any unlisted value map to SDRAM, Camera maps to the card, and Both maps to
            // card and SDRAM. The value is written only when the camera supports SaveMedia.
            uint saveMedia = SaveMedia switch
            {
                CameraSaveMedia.Host => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_SDRAM,
                CameraSaveMedia.Camera => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_Card,
                CameraSaveMedia.Both => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_Card_SDRAM,
                _ => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_SDRAM
            };

            if (Camera.SupportsCapability(eNkMAIDCapability.kNkMAIDCapability_SaveMedia))
            {
                await Task.Run(() =>
                    Camera.SetUnsigned(eNkMAIDCapability.kNkMAIDCapability_SaveMedia, saveMedia)).ConfigureAwait(false);
            }

            // Refreshing the format here also sets _currentImageSetFormat, which
            // CameraOnImageReady needs to label non-raw images.
            var currentFormat = await GetImageSetFormat().ConfigureAwait(false);
            // The command is stored before Capture, so events raised during the capture find it;
            // the using block disposes it once the result is built.
            using (_activeCommand = new ShootPhotosCommand(currentFormat))
            {
                Camera.Capture();
                // Completes after CameraOnCaptureComplete calls SignalFinish.
                await _activeCommand.WaitFinishAsync().ConfigureAwait(false);

                // Every image sets ImageNameFromCamera to the same fixed text, which has no
                // extension, so the name passes through unchanged.
                var name = Path.GetFileNameWithoutExtension(_activeCommand.ImageNameFromCamera);
                return new CameraImageSet(_activeCommand.ResultImages, currentFormat,
                    name);
            }
        }

        /// <summary>
        /// Uses the same setup as ShootPhotos, but returns the running command without waiting on
        /// it or disposing it. The caller waits on the command, and this provider's Dispose
        /// disposes the latest one.
        /// </summary>
        public async Task<IShootPhotosCommand> BeginShootPhotos()
        {
            uint saveMedia = SaveMedia switch
            {
                CameraSaveMedia.Host => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_SDRAM,
                CameraSaveMedia.Camera => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_Card,
                CameraSaveMedia.Both => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_Card_SDRAM,
                _ => (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_SDRAM
            };

            if (Camera.SupportsCapability(eNkMAIDCapability.kNkMAIDCapability_SaveMedia))
            {
                await Task.Run(() =>
                    Camera.SetUnsigned(eNkMAIDCapability.kNkMAIDCapability_SaveMedia, saveMedia)).ConfigureAwait(false);
            }

            var currentFormat = await GetImageSetFormat().ConfigureAwait(false);

            _activeCommand = new ShootPhotosCommand(currentFormat);
            Camera.Capture();
            return _activeCommand;
        }

        public Task<TriggerAfResult> TriggerAf()
        {
            // This provider does not offer autofocus triggering; every call throws.
            throw new NotSupportedException();
        }


        public async Task SetImageSetFormat(ICameraImageSetFormat format)
        {
            if (!(format is NikonCameraImageSetFormat nikonFormat))
            {
                throw new InvalidCameraPropertyValueException(
                    $"Format should be of type \"{nameof(NikonCameraImageSetFormat)}\"");
            }

            // Read-modify-write: the live enum is fetched, only its Index is changed, and it is
            // written back. The cached format is updated only after the write succeeds.
            var nikonEnum = await Camera.GetEnumAsync(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel)
                .ConfigureAwait(false);
            nikonEnum.Index = nikonFormat.EnumIndex;

            await Camera.SetEnumAsync(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel, nikonEnum)
                .ConfigureAwait(false);

            _currentImageSetFormat = nikonFormat;
        }

        public async Task<ICameraImageSetFormat> GetImageSetFormat()
        {
            var nikonEnum = await Camera.GetEnumAsync(eNkMAIDCapability.kNkMAIDCapability_CompressionLevel)
                .ConfigureAwait(false);
            // Single throws InvalidOperationException when the camera's index has no cached entry,
            // including while the list is still empty.
            var format = _availableFormats.Single(v => v.EnumIndex == nikonEnum.Index);
            _currentImageSetFormat = format;
            return format;
        }

        /// <summary>
        /// Every capability except the compression level is ignored. The catches keep lookup
        /// failures from leaving this async void handler.
        /// </summary>
        private async void CameraOnCapabilityValueChanged(NikonDevice sender, eNkMAIDCapability capability)
        {
            if (capability != eNkMAIDCapability.kNkMAIDCapability_CompressionLevel)
            {
                return;
            }

            try
            {
                var imageSetFormat = await GetImageSetFormat().ConfigureAwait(false);
                ImageSetFormatChanged?.Invoke(this, imageSetFormat);
            }
            catch (ArgumentNullException)
            {
                // Format list not initialized yet; no change is reported.
            }
            catch (InvalidOperationException)
            {
                // Current format not in the cached list; no change is reported.
            }
        }

        private void CameraOnImageReady(NikonDevice sender, NikonImage image)
        {
            // Images that arrive with no stored command, such as from a capture not started here,
            // are dropped.
            if (_activeCommand == null)
            {
                return;
            }

            Log.Information("Nikon image ready");
            _activeCommand.SignalShutterClosed();

            // Convert to result
            var stream = new MemoryStream(image.Buffer);
            IImageFormat imageFormat;
            // A non-raw image counts as TIFF when the current format name contains "tiff" in any
            // letter case, and as JPEG otherwise; raw images are tagged as Nikon raw.
            if (image.Type != NikonImageType.Raw)
            {
                imageFormat = _currentImageSetFormat.ValueName.ToLowerInvariant().Contains("tiff")
                    ? GeneralImageFormat.Tiff
                    : GeneralImageFormat.Jpeg;
            }
            else
            {
                imageFormat = RawImageFormat.Nikon;
            }
            _activeCommand.ImageNameFromCamera = "NIKON_NOT_SUPPORTED";
            _activeCommand.AddCameraImage(new CameraImage(stream, imageFormat));
        }

        private void CameraOnCaptureComplete(NikonDevice sender, int data)
        {
            // A completion with no stored command has nothing to signal and is ignored.
            if (_activeCommand == null)
            {
                return;
            }

            Log.Information("Nikon capture complete");
            _activeCommand.SignalFinish();
        }
    }
}
