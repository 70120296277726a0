/*
 * A photo shot in progress: callers can await the start of frame downloads or the finish, and then
 * build the image set.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public interface IShootPhotosCommand : IDisposable
    {
        ShootPhotosCommandStatus Status { get; }

        Task WaitStartDownloadingFrames();

        Task WaitFinishAsync();

        CameraImageSet CreateCameraImageSet();
    }
}
