/*
 * Simulates photo capture by drawing white 3000x2500 JPEG images. Each image is labelled with the
 * camera name, a running "IMG_n" file name, the current ISO and the current image-set format. The
 * positioned overloads also print the row, column and stage positions. ShootPhotos returns a
 * finished CameraImageSet, while BeginShootPhotos returns a ShootPhotosCommand that already holds
 * its single image. All four capture methods share one counter and one current format, so names
 * keep increasing across them, and each shot uses whatever format SetImageSetFormat last set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenCvSharp;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.CameraControl.Fake
{
    public class FakePhotoShootingProvider : IPhotoShootingProvider
    {
        /// <summary>
        /// Queried on every shot to print the current ISO name.
        /// </summary>
        private readonly FakeBasicPhotoShootingSettingsProvider _settingsProvider;
        private readonly string _cameraName;
        /// <summary>
        /// Starts as the first listed format, "LargeJpeg", and changes only through
        /// SetImageSetFormat. Every image set or command is tagged with the format current at the
        /// moment it is shot.
        /// </summary>
        private ICameraImageSetFormat _currentFormat;
        /// <summary>
        /// Fixed for the provider's lifetime. SetImageSetFormat checks only the type, so it also
        /// accepts FakeCameraImageSetFormat instances that are not in this list.
        /// </summary>
        private readonly ICameraImageSetFormat[] _availableImageSetFormats;

        public FakePhotoShootingProvider(FakeBasicPhotoShootingSettingsProvider basicPhotoShootingSettingsProvider, string cameraName)
        {
            _settingsProvider = basicPhotoShootingSettingsProvider;
            _cameraName = cameraName;
            _availableImageSetFormats = new[]
            {
                new FakeCameraImageSetFormat("LargeJpeg", 1),
                new FakeCameraImageSetFormat("MiddleJpeg", 1),
                new FakeCameraImageSetFormat("SmallJpeg", 1)
            };
            _currentFormat = _availableImageSetFormats[0];
        }

        public event TypedEventHandler<IPhotoShootingProvider, ICameraImageSetFormat> ImageSetFormatChanged;

        public IEnumerable<ICameraImageSetFormat> AvailableImageSetFormats => _availableImageSetFormats;

        public CameraSaveMedia SaveMedia { get; set; }

        public Task<CameraImageSet> ShootPhotos(int rowIndex, int colIndex, int turntablePos, int cranePos)
        {
            // Post-increment, so the first shot on a new provider is "IMG_0" and the next is
            // "IMG_1", whichever of the four methods takes them.
            var baseFilename = $"IMG_{_imageCounter++}";

            using (Mat mat = new Mat(new Size(3000, 2500), MatType.CV_8UC3))
            {
                mat.SetTo(Scalar.White);

                // Row and column make up the title as "row_col"; for example, rowIndex 2 and
                // colIndex 5 print "2_5".
                mat.PutText($"{rowIndex}_{colIndex} ({_cameraName})", new Point(1200, 600), HersheyFonts.HersheySimplex, 9, Scalar.Black, 7);
                mat.PutText($"Name: {baseFilename}", new Point(200, 1300), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                // Blocks on the settings provider's ISO task to read its display name.
                mat.PutText($"ISO: {_settingsProvider.GetIso().Result.ValueName}", new Point(200, 1500), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Quality: {_currentFormat.ValueName}", new Point(200, 1700), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Table pos: {turntablePos}", new Point(200, 1900), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Crane pos: {cranePos}", new Point(200, 2100), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);

                // The Mat is disposed when the method returns. The returned image keeps only the
                // JPEG stream encoded from it.
                CameraImage image = new CameraImage(mat.ToMemoryStream(".jpg"), GeneralImageFormat.Jpeg);
                var images = new List<CameraImage> { image };
                var imageSet = new CameraImageSet(images, _currentFormat, baseFilename);
                // Returns an already completed task, so the image is fully drawn and encoded
                // before the caller receives it.
                return Task.FromResult(imageSet);
            }
        }

        /// <summary>
        /// Draws the same picture and advances the same counter as the positioned ShootPhotos. The
        /// image is added to a ShootPhotosCommand built with the current format, and the base file
        /// name appears only on the picture.
        /// </summary>
        public Task<IShootPhotosCommand> BeginShootPhotos(int rowIndex, int colIndex, int turntablePos, int cranePos)
        {
            var baseFilename = $"IMG_{_imageCounter++}";

            using (Mat mat = new Mat(new Size(3000, 2500), MatType.CV_8UC3))
            {
                mat.SetTo(Scalar.White);

                mat.PutText($"{rowIndex}_{colIndex} ({_cameraName})", new Point(1200, 600), HersheyFonts.HersheySimplex, 9, Scalar.Black, 7);
                mat.PutText($"Name: {baseFilename}", new Point(200, 1300), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"ISO: {_settingsProvider.GetIso().Result.ValueName}", new Point(200, 1500), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Quality: {_currentFormat.ValueName}", new Point(200, 1700), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Table pos: {turntablePos}", new Point(200, 1900), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Crane pos: {cranePos}", new Point(200, 2100), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);

                CameraImage image = new CameraImage(mat.ToMemoryStream(".jpg"), GeneralImageFormat.Jpeg);
                ShootPhotosCommand command = new ShootPhotosCommand(_currentFormat);
                command.AddCameraImage(image);
                return Task.FromResult<IShootPhotosCommand>(command);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Counts shots for naming only. Nothing resets it during the provider's lifetime.
        /// </summary>
        private int _imageCounter = 0;
        /// <summary>
        /// Variant without row, column or stage positions. It draws a "Reshoot/Single" title plus
        /// the name, ISO and quality lines.
        /// </summary>
        public Task<CameraImageSet> ShootPhotos()
        {
            var baseFilename = $"IMG_{_imageCounter++}";

            using (Mat mat = new Mat(new Size(3000, 2500), MatType.CV_8UC3))
            {
                mat.SetTo(Scalar.White);

                mat.PutText($"Reshoot/Single ({_cameraName})", new Point(200, 600), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Name: {baseFilename}", new Point(200, 1300), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"ISO: {_settingsProvider.GetIso().Result.ValueName}", new Point(200, 1500), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Quality: {_currentFormat.ValueName}", new Point(200, 1700), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);

                CameraImage image = new CameraImage(mat.ToMemoryStream(".jpg"), GeneralImageFormat.Jpeg);
                var images = new List<CameraImage> { image };
                var imageSet = new CameraImageSet(images, _currentFormat, baseFilename);
                return Task.FromResult(imageSet);
            }
        }

        /// <summary>
        /// Same picture as the positionless ShootPhotos, but the image is handed back inside a
        /// ShootPhotosCommand instead of a CameraImageSet.
        /// </summary>
        public Task<IShootPhotosCommand> BeginShootPhotos()
        {
            var baseFilename = $"IMG_{_imageCounter++}";

            using (Mat mat = new Mat(new Size(3000, 2500), MatType.CV_8UC3))
            {
                mat.SetTo(Scalar.White);

                mat.PutText($"Reshoot/Single ({_cameraName})", new Point(200, 600), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Name: {baseFilename}", new Point(200, 1300), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"ISO: {_settingsProvider.GetIso().Result.ValueName}", new Point(200, 1500), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                mat.PutText($"Quality: {_currentFormat.ValueName}", new Point(200, 1700), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);

                CameraImage image = new CameraImage(mat.ToMemoryStream(".jpg"), GeneralImageFormat.Jpeg);
                ShootPhotosCommand command = new ShootPhotosCommand(_currentFormat);
                command.AddCameraImage(image);
                return Task.FromResult<IShootPhotosCommand>(command);
            }
        }

        public Task<TriggerAfResult> TriggerAf()
        {
            // Always reports success immediately, without any simulated focusing delay.
            return Task.FromResult(TriggerAfResult.Success);
        }

        /// <summary>
        /// Accepts any FakeCameraImageSetFormat and raises ImageSetFormatChanged on every accepted
        /// call, even when the format is unchanged. Any other type throws
        /// InvalidCameraPropertyValueException and leaves the current format as it was.
        /// </summary>
        public Task SetImageSetFormat(ICameraImageSetFormat format)
        {
            if (format is FakeCameraImageSetFormat castFormat)
            {
                _currentFormat = castFormat;
                ImageSetFormatChanged?.Invoke(this, castFormat);
                return Task.CompletedTask;
            }

            throw new InvalidCameraPropertyValueException("Format should be of type \"FakeCameraImageSetFormat\"");
        }

        public Task<ICameraImageSetFormat> GetImageSetFormat()
        {
            return Task.FromResult<ICameraImageSetFormat>(_currentFormat);
        }
    }
}
