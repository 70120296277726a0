/*
 * Pairs an image stream with its format and owns the stream, so disposing the image disposes it.
 */
namespace Valmetra.Photo3DStudio.CameraControl
{
    using System;
    using System.IO;

    public class CameraImage : IDisposable
    {
        public CameraImage(Stream imageStream, Models.IImageFormat format)
        {
            // The stream is required, but the format is stored as given, even if null.
            this.Stream = imageStream ?? throw new ArgumentNullException(nameof(imageStream));
            this.Format = format;
        }

        public Stream Stream { get; }

        public Models.IImageFormat Format { get; }

        public void Dispose()
        {
            this.Stream?.Dispose();
        }
    }
}
