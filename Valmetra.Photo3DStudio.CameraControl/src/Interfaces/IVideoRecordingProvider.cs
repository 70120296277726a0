/*
 * Video recording control: the Canon provider checks GetStatus before it starts or stops a
 * recording and throws when the state does not fit. It then returns the downloaded file once the
 * recording stops, and raises RecordingStatusChanged when the camera reports a movie status
 * change.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    /// <summary>
    /// For camera models: DSLM/DSLR
    /// </summary>
    public interface IVideoRecordingProvider : ICameraApiComponent, System.IDisposable
    {
        event TypedEventHandler<IVideoRecordingProvider, VideoRecordingStatus> RecordingStatusChanged;

        Task<VideoRecordingStatus> GetStatus();

        Task BeginRecordingVideo();
        Task<CameraVideo> StopAndDownloadVideo();
    }
}
