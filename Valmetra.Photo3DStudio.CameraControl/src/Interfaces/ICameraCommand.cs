/*
 * Contract for a running camera command: awaitable phase milestones, current status, and building
 * the resulting image set.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using Models;

    public interface ICameraCommand : IDisposable
    {
        CameraCommandStatus Status { get; }

        Task WaitStartDownloadingFrames();

        Task WaitFinishAsync();

        CameraImageSet CreateCameraImageSet();
    }
}
