/*
 * Adapts the Canon low-level live view to ILiveViewProvider: start, stop and the enabled flag go
 * straight to the camera wrapper, and each frame stream it pushes is wrapped as a JPEG
 * CameraImage.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    internal class CanonLiveViewProvider : CanonCameraApiComponentBase, ILiveViewProvider
    {
        public CanonLiveViewProvider(CanonCameraLowLevelApi camera) 
            : base(camera)
        {
            // Select is lazy, so frames are wrapped per subscriber as they arrive, not buffered
            // here.
            LiveViewUpdated = camera.LiveViewUpdated.Select(stream => new CameraImage(stream, GeneralImageFormat.Jpeg));
        }

        public IObservable<CameraImage> LiveViewUpdated { get; }

        public bool IsLiveViewEnabled => Camera.IsLiveViewOn;

        public Task StartLiveView()
        {
            return Camera.StartLiveView();
        }

        public Task StopLiveView()
        {
            // Switches live view output off on the camera as well.
            return Camera.StopLiveView(disableOnCamera: true);
        }
    }
}
