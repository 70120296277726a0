/*
 * Pairs a recorded video stream with the camera's file name. The stream is owned, so disposing the
 * video disposes it; a null stream is rejected.
 */
using System;
using System.IO;

namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    public class CameraVideo : IDisposable
    {
        public CameraVideo(Stream videoStream, string imageNameFromCamera)
        {
            Stream = videoStream ?? throw new ArgumentNullException(nameof(videoStream));
            ImageNameFromCamera = imageNameFromCamera;
        }

        public Stream Stream { get; }
        public string ImageNameFromCamera { get; }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
