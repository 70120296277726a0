/*
 * A video recording in progress: its status, and a task that completes with the downloaded video.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public interface IRecordVideoCommand : IDisposable
    {
        RecordVideoCommandStatus Status { get; }

        Task<CameraVideo> WaitFinishAsync();
    }
}
