/*
 * Simulates live view with a background loop that draws a frame about every 100 ms. Each frame is
 * a white 3000x2500 image labelled with the camera name and a frame counter, encoded as JPEG and
 * pushed to subscribers of LiveViewUpdated. StartLiveView returns as soon as the loop is launched.
 * StopLiveView cancels the loop and waits for it to end before clearing IsLiveViewEnabled.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using OpenCvSharp;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.CameraControl.Fake
{
    public class FakeLiveViewProvider : ILiveViewProvider
    {
        private readonly string _cameraName;
        private Task _worker;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Emits frames on the worker thread, so subscribers are called there, not on the caller's
        /// thread.
        /// </summary>
        private readonly Subject<CameraImage> _liveViewSubject = new Subject<CameraImage>();

        public FakeLiveViewProvider(string cameraName)
        {
            _cameraName = cameraName;
        }

        public IObservable<CameraImage> LiveViewUpdated => _liveViewSubject;
        public bool IsLiveViewEnabled { get; private set; }

        public Task StartLiveView()
        {
            IsLiveViewEnabled = true;
            _cts = new CancellationTokenSource();
            _worker = Task.Run(async () =>
            {
                int imgNum = 0;
                // Cancellation is checked only between frames, and the delay does not observe the
                // token. A stop request therefore waits for the current delay and frame to finish.
                while (!_cts.IsCancellationRequested)
                {
                    // Incremented before use, so the first frame is labelled "LV_1".
                    imgNum++;
                    await Task.Delay(100);

                    var baseFilename = $"LV_{imgNum}";

                    using (Mat mat = new Mat(new Size(3000, 2500), MatType.CV_8UC3))
                    {
                        mat.SetTo(Scalar.White);

                        mat.PutText($"LiveView ({_cameraName})", new Point(300, 600), HersheyFonts.HersheySimplex, 6, Scalar.Black, 7);
                        mat.PutText($"Num: {baseFilename}", new Point(200, 1300), HersheyFonts.HersheySimplex, 4, Scalar.Black, 7);

                        // The Mat is disposed when the using block ends. The image keeps only the
                        // JPEG stream encoded from it.
                        CameraImage image = new CameraImage(mat.ToMemoryStream(".jpg"), GeneralImageFormat.Jpeg);
                        _liveViewSubject.OnNext(image);
                    }
                }
            });
            return Task.CompletedTask;
        }

        public async Task StopLiveView()
        {
            // _cts is null until StartLiveView has run, so StopLiveView must come after a
            // StartLiveView call.
            _cts.Cancel();
            // Awaiting the worker makes IsLiveViewEnabled go false only after the last frame has
            // been emitted.
            await _worker;
            IsLiveViewEnabled = false;
        }
    }
}
