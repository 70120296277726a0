/*
 * Contract for the images of a photo set: imports from a file, an OpenCV Mat or a camera image
 * set, each placed by an ordering id and row index, the camera import also taking turntable and
 * crane positions, a reshoot flag and shooting settings; it also removes one or all images,
 * regenerates previews and cleans project files unrelated to the project.
 */
using System.IO.Abstractions;
using System.Threading.Tasks;
using OpenCvSharp;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IPhotoSetContentManagerService
    {
        Task ImportImageAsync(IFileInfo file, PhotoSet photoSet, int imageOrderingId, int rowIndex);

        Task ImportImageAsync(Mat mat, PhotoSet photoSet, int imageOrderingId, int rowIndex, string sourceName, PhotoShootingSettingsGroup settings = null);

        Task ImportCameraImageSetAsync(CameraImageSet imageSet, PhotoSet photoSet, int imageOrderingId, int rowIndex, int turntablePosition, int cranePosition, bool isReshoot, PhotoShootingSettingsGroup settings);

        Task RemoveSingleImageAsync(PhotoSetImage image, bool normalize);

        Task RemoveAllImagesAsync(PhotoSet photoSet);

        void RegeneratePreviewsForImage(PhotoSetImage image);

        Mat GetCurrentPreviewImage(PhotoSetImage image);

        void CleanUnrelatedProjectFiles();
    }
}
