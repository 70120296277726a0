/*
 * Pairs an image stream with its format and owns that stream, so disposing the image disposes the
 * stream. A null stream is rejected; the format is stored unchecked.
 */
using System;
using System.IO;

namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    public class CameraImage : IDisposable
    {
        public CameraImage(Stream imageStream, IImageFormat format)
        {
            Stream = imageStream ?? throw new ArgumentNullException(nameof(imageStream));
            Format = format;
        }

        public Stream Stream { get; }
        public IImageFormat Format { get; }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
