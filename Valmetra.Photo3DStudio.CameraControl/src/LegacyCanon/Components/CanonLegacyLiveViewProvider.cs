/*
 * Adapts one SDK camera's live view to an observable stream: each frame the camera raises is
 * wrapped as a JPEG CameraImage and pushed to subscribers. Start and stop run the SDK calls on the
 * thread pool, and Dispose detaches from the camera event before completing the subject.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon.Components
{
    internal class CanonLegacyLiveViewProvider : CanonLegacyCameraApiComponentBase, ILiveViewProvider
    {
        private readonly Subject<CameraImage> _liveViewSubject;

        public CanonLegacyLiveViewProvider(Camera camera) : base(camera)
        {
            // Subscribed in the constructor, so frames flow whenever live view runs until Dispose
            // detaches.
            Camera.LiveViewUpdated += CameraOnLiveViewUpdated;
            _liveViewSubject = new Subject<CameraImage>();
        }

        public IObservable<CameraImage> LiveViewUpdated => _liveViewSubject;

        public bool IsLiveViewEnabled => Camera.IsLiveViewOn;

        public void Dispose()
        {
            Camera.LiveViewUpdated -= CameraOnLiveViewUpdated;
            _liveViewSubject?.Dispose();
        }

        /// <summary>
        /// Task.Run moves the SDK call off the caller's thread; the returned task completes once
        /// the call returns.
        /// </summary>
        public Task StartLiveView()
        {
            return Task.Run(() =>
            {
                Camera.StartLiveView();
            });
        }

        public Task StopLiveView()
        {
            return Task.Run(() =>
            {
                Camera.StopLiveView(true);
            });
        }

        /// <summary>
        /// Every frame is labelled JPEG; the stream from the SDK is passed on as it is, without
        /// copying.
        /// </summary>
        private void CameraOnLiveViewUpdated(Camera sender, System.IO.Stream img)
        {
            _liveViewSubject.OnNext(new CameraImage(img, GeneralImageFormat.Jpeg));
        }
    }
}
