/*
 * Discovers Canon cameras by polling the EDSDK wrapper every 2.25 seconds on a background loop and
 * turns each newly seen camera handle into an initialized CameraController, announced through
 * OnCameraAdded. The _cameras map, keyed by native handle, records which handles are already set
 * up; a controller removes itself when disposed, so a handle seen again later is initialized anew.
 * StartMonitoringDevices starts scanning, and Dispose stops the loop, disposes every controller
 * and then the low-level API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    public class CanonCameraProvider : CameraProviderBase
    {
        private readonly CanonLowLevelApi _canonApi;
        private readonly Dictionary<IntPtr, CameraController> _cameras;
        /// <summary>
        /// Admits one camera setup at a time; InitializeCameraApi waits on it and releases it in
        /// finally.
        /// </summary>
        private readonly SemaphoreSlim _cameraInitializationSemaphore;
        private readonly CancellationTokenSource _cancellationTokenSource;

        public CanonCameraProvider(string version)
            : base($@"Resources\EDSDK\{version}\Win64", "EDSDK.dll")
        {
            _cameraInitializationSemaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);
            _cancellationTokenSource = new CancellationTokenSource();
            _cameras = new Dictionary<IntPtr, CameraController>();

            _canonApi = new CanonLowLevelApi();
            // Blocks until the SDK wrapper is ready; GetAwaiter().GetResult() rethrows a failure
            // as the original exception, not wrapped in AggregateException.
            _canonApi.InitializeAsync().GetAwaiter().GetResult();
        }

        public override void StartMonitoringDevices()
        {
            // StartNew with an async lambda yields a task of a task; Unwrap gives one that ends
            // with the loop, and the continuation logs that end, with task.Exception null after a
            // cancellation.
            Task.Factory.StartNew(
                    async () =>
                    {
                        // The delay takes no token, so a Dispose during the pause ends the loop
                        // only after those 2250 ms elapse.
                        while (!_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            await InitializeCanonCameras().ConfigureAwait(false);
                            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                            await Task.Delay(TimeSpan.FromMilliseconds(2250)).ConfigureAwait(false);
                        }
                    }, 
                    _cancellationTokenSource.Token, 
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default)
                .Unwrap()
                .ContinueWith(task => Log.Information(task.Exception, "CanonCameraProvider device discovery loop stopped"))
                .Forget();
        }

        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposing) return;
            _cancellationTokenSource.Cancel();
            // Iterates a copy because each controller's Disposed handler removes it from _cameras,
            // which would otherwise change the dictionary during enumeration.
            foreach (var camera in _cameras.Values.ToArray())
            {
                camera.Dispose();
            }

            _canonApi?.Dispose();
        }

        private async Task InitializeCanonCameras()
        {
            try
            {
                // New cameras are set up one after another; a failure of the list call is logged
                // below and the loop tries again on its next pass.
                var cameras = await _canonApi.GetCameraPointerList().ConfigureAwait(false);

                foreach (var cameraPtr in cameras)
                {
                    if (!_cameras.ContainsKey(cameraPtr))
                    {
                        await InitializeCameraApi(cameraPtr).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during camera list lookup");
            }
        }

        private async Task InitializeCameraApi(IntPtr cameraPtr)
        {
            await _cameraInitializationSemaphore.WaitAsync().ConfigureAwait(false);
            CanonCameraApi? camera = null;
            try
            {
                var cameraApi = _canonApi.CreateCameraApi(cameraPtr);
                camera = new CanonCameraApi(cameraApi);
                await camera.Initialize().ConfigureAwait(false);
                var cameraController = new CameraController(camera);
                cameraController.Disposed += _ => _cameras.Remove(cameraPtr);

                // Registered only after Initialize succeeds; if setup throws, the camera is
                // disposed, nothing is added and the next scan retries that camera.
                _cameras.Add(cameraPtr, cameraController);
                OnCameraAdded(cameraController);

                Log.Information("Initialized Camera API {CameraName} {ID}", camera.CameraName, camera.CameraIdentifier);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during camera initialization");
                camera?.Dispose();
            }
            finally
            {
                _cameraInitializationSemaphore.Release();
            }
        }
    }
}
