/*
 * Streams Nikon live-view frames as JPEG CameraImages through an Rx subject. StartLiveView enables
 * live view and starts a background loop that fetches frames until it is cancelled. StopLiveView
 * cancels that loop, waits for it to end, then disables live view and drops the listener, so
 * StartLiveView has to come first.
 */
#region

using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Nikon;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Serilog;

#endregion

namespace Valmetra.Photo3DStudio.CameraControl.Nikon;

internal class NikonLiveViewProvider : NikonCameraApiComponentBase, ILiveViewProvider
{
    private LiveViewListener _liveViewListener;
    /// <summary>
    /// Subscribers get only the frames pushed after they subscribe.
    /// </summary>
    private readonly Subject<CameraImage> _liveViewSubject = new Subject<CameraImage>();
    
    public NikonLiveViewProvider(NikonDevice camera) : base(camera)
    {
    }

    public IObservable<CameraImage> LiveViewUpdated => _liveViewSubject;
    public bool IsLiveViewEnabled => Camera.LiveViewEnabled;

    public void Dispose()
    {
        _liveViewListener?.Dispose();
    }

    public Task StartLiveView()
    {
        Camera.LiveViewEnabled = true;
        _liveViewListener = new LiveViewListener(Camera, OnLiveViewImageReceived);

        return Task.CompletedTask;
    }

    public async Task StopLiveView()
    {
        // Waiting first keeps the loop from fetching frames after live view has been switched off.
        await _liveViewListener.WaitForExit();
        
        Camera.LiveViewEnabled = false;
        _liveViewListener.Dispose();
        _liveViewListener = null;
    }

    private void OnLiveViewImageReceived(NikonLiveViewImage img)
    {
        // Each frame's JPEG bytes are wrapped in a new MemoryStream.
        var cameraImage = new CameraImage(new System.IO.MemoryStream(img.JpegBuffer), GeneralImageFormat.Jpeg);
        _liveViewSubject.OnNext(cameraImage);
    }

    private class LiveViewListener : IDisposable
    {
        private readonly Task _task;
        private readonly TaskCompletionSource<object> _tcs;
        private readonly CancellationTokenSource _cts;

        public LiveViewListener(NikonDevice nikonDevice, Action<NikonLiveViewImage> callback)
        {
            _tcs = new TaskCompletionSource<object>();
            _cts = new CancellationTokenSource();

            _task = Task.Run(() =>
            {
                try
                {
                    // Cancellation is checked only here, so a GetLiveViewImage call already in
                    // progress finishes before the loop ends.
                    while (!_cts.IsCancellationRequested)
                    {
                        var img = nikonDevice.GetLiveViewImage();
                        callback(img);
                    }

                    // The result carries no value; the task only marks that the loop has ended.
                    _tcs.SetResult(default);
                }
                catch (Exception ex)
                {
                    // The loop has ended, so a later WaitForExit completes as well.
                    Log.Error(ex, "Error in Nikon live view thread");
                    _tcs.SetResult(default);
                }
            });
        }

        public Task WaitForExit()
        {
            // Requests cancellation and returns the task that completes once the loop ends,
            // whether it stopped normally or after an error.
            _cts.Cancel();
            return _tcs.Task;
        }

        public void Dispose()
        {
            _cts?.Dispose();
        }
    }
}
