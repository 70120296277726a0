/*
 * Groups the images from one shot with the set format and the camera's file name. Holds no
 * resources of its own, so each contained image must be disposed separately.
 */
using System.Collections.Generic;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    public class CameraImageSet
    {
        public CameraImageSet(IReadOnlyList<CameraImage> images, ICameraImageSetFormat format, string imageNameFromCamera)
        {
            Images = images;
            Format = format;
            ImageNameFromCamera = imageNameFromCamera;
        }

        public IReadOnlyList<CameraImage> Images { get; }

        public ICameraImageSetFormat Format { get; }

        public string ImageNameFromCamera { get; }
    }
}
