/*
 * Finds legacy Canon cameras through the EDSDK wrapper and turns each one into a CameraController
 * that the base provider reports as added. A background loop polls the SDK camera list every 250
 * ms and opens any camera that has no controller yet; any failure during polling or opening
 * disposes all controllers and replaces the CanonAPI instance. Severe and non-severe error events
 * from the static ErrorHandler are matched to a controller by camera ID and dispose that
 * controller's camera API. StartMonitoringDevices must run before polling can use _canonApi, and
 * Dispose cancels the loop, disposes the controllers and then the SDK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentAssertions;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon
{
    /// <summary>
    /// Camera provider for the legacy Canon SDK; it owns the SDK instance and the list of live
    /// controllers.
    /// </summary>
    public class CanonLegacyCameraProvider : CameraProviderBase
    {
        /// <summary>
        /// Controllers currently open; each is added after a successful open and removed again from
        /// its Disposed event.
        /// </summary>
        private readonly List<Models.CameraController> _cameras;
        /// <summary>
        /// Capacity one, so camera opening runs one at a time.
        /// </summary>
        private readonly SemaphoreSlim _cameraInitializationSemaphore;
        /// <summary>
        /// Cancelled only by Dispose, which ends the polling loop.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Null until StartMonitoringDevices runs, and swapped for a fresh instance whenever the
        /// SDK is restarted.
        /// </summary>
        private CanonAPI? _canonApi;

        /// <summary>
        /// Passes the versioned native folder (for example "Resources\EDSDK\{version}\Win64") and
        /// the DLL name to the base class.
        /// </summary>
        public CanonLegacyCameraProvider(string version) : base($"Resources\\EDSDK\\{version}\\Win64", "EDSDK.dll")
        {
            _cameraInitializationSemaphore = new SemaphoreSlim(1, 1);
            _cancellationTokenSource = new CancellationTokenSource();
            _cameras = new List<Models.CameraController>();

            // ErrorHandler is static, so these subscriptions outlive the provider unless Dispose
            // removes them.
            ErrorHandler.SevereErrorHappened += ErrorHandlerOnSevereErrorHappened;
            ErrorHandler.NonSevereErrorHappened += ErrorHandlerOnNonSevereErrorHappened;
        }

        /// <summary>
        /// Creates the SDK instance first, then starts the discovery loop that uses it.
        /// </summary>
        public override void StartMonitoringDevices()
        {
            _canonApi = new CanonAPI();

            // The delegate is async, so StartNew returns a task wrapping a task; Unwrap makes the
            // continuation wait for the loop itself rather than its first await.
            Task.Factory.StartNew(async () =>
            {
                while (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    await InitializeCanonCameras();

                    // Checked after each pass so that a cancellation requested during camera
                    // opening ends the loop before it waits again.
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    await Task.Delay(TimeSpan.FromMilliseconds(250));
                }
            }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap()
                      .ContinueWith(task =>
                      {
                          // Runs however the loop ends and logs the loop's exception, if any, with
                          // the stop message.
                          Log.Information(task.Exception, "CanonLegacyCameraProvider device discovery loop stopped");
                      })
                      .Forget();
        }

        /// <summary>
        /// Only managed cleanup is done, so the finalizer path returns at once.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            // Cancelled first so the polling loop stops opening cameras while the list is being
            // torn down.
            _cancellationTokenSource.Cancel();

            // Iterates a copy because disposing a controller can remove it from _cameras through
            // OnCameraControllerDisposed.
            foreach (Models.CameraController controller in _cameras.ToArray())
            {
                controller.Dispose();
            }

            ErrorHandler.SevereErrorHappened -= ErrorHandlerOnSevereErrorHappened;
            ErrorHandler.NonSevereErrorHappened -= ErrorHandlerOnNonSevereErrorHappened;
            _canonApi?.Dispose();
        }

        /// <summary>
        /// Severe errors must come from an SDK Camera; the matching controller is found by
        /// comparing its identifier with the camera ID as a string, and only its camera API is
        /// disposed.
        /// </summary>
        private void ErrorHandlerOnSevereErrorHappened(object sender, Exception ex)
        {
            if (!(sender is Camera senderCamera))
            {
                throw new ArgumentException("Expected sender to be EDSDK Camera");
            }

            Log.Error(ex, "Severe error occured on camera {Camera}, disposing", senderCamera.DeviceName);

            Models.CameraController? cameraController = _cameras.FirstOrDefault(controller => controller.CameraApi.CameraIdentifier == senderCamera.ID.ToString());

            if (cameraController == null)
            {
                Log.Error("Camera {DeviceName} is not registered inside CameraManagerService", senderCamera.DeviceName);
                return;
            }

            cameraController.CameraApi.Dispose();
        }

        /// <summary>
        /// Same lookup and disposal as the severe handler, but the event carries only an SDK error
        /// code.
        /// </summary>
        private void ErrorHandlerOnNonSevereErrorHappened(object sender, ErrorCode errorCode)
        {
            if (!(sender is Camera senderCamera))
            {
                throw new ArgumentException("Expected sender to be EDSDK Camera");
            }

            Log.Error("Non-severe error {ErrorCode} occured on camera {Camera}, disposing", errorCode, senderCamera.DeviceName);

            Models.CameraController? cameraController = _cameras.FirstOrDefault(controller => controller.CameraApi.CameraIdentifier == senderCamera.ID.ToString());

            if (cameraController == null)
            {
                Log.Error("Camera {DeviceName} is not registered inside CameraManagerService", senderCamera.DeviceName);

                return;
            }

            cameraController.CameraApi.Dispose();
        }

        /// <summary>
        /// One polling pass: each camera the SDK reports without a matching controller is opened;
        /// any exception, including from the SDK list call, restarts the SDK.
        /// </summary>
        private async Task InitializeCanonCameras()
        {
            try
            {
                List<Camera>? canonCameras = _canonApi.GetCameraList();

                foreach (Camera? canonCamera in canonCameras)
                {
                    Models.CameraController[] initializedCameras = _cameras.Where(camera => camera.CameraApi.CameraIdentifier == canonCamera.ID.ToString()).ToArray();

                    // A camera with one existing controller is skipped; if more than one matched,
                    // the assertion below throws and the catch restarts the SDK.
                    if (initializedCameras.Length == 0)
                    {
                        await InitializeCameraApi(canonCamera).ConfigureAwait(false);
                    }
                    else
                    {
                        // This must not happen
                        initializedCameras.Length.Should().Be(1, "Multiple camera APIs initialized for same low-level API");
                    }
                }
            }
            catch (Exception ex)
            {
                ReinitializeLowLevelCanonApi(ex);
            }
        }

        /// <summary>
        /// Disposes every controller through a copy of the list, then replaces the SDK instance, so
        /// all cameras are reopened by the next polling pass.
        /// </summary>
        private void ReinitializeLowLevelCanonApi(Exception? ex)
        {
            Log.Error(ex, "Possible internal CanonAPI error, restarting CanonAPI");

            foreach (Models.CameraController camera in _cameras.ToArray())
            {
                camera.Dispose();
            }

            _canonApi.Dispose();
            _canonApi = new CanonAPI();
        }

        /// <summary>
        /// Opens one camera and registers its controller; on any failure the partly built API is
        /// disposed and the whole SDK is restarted.
        /// </summary>
        private async Task InitializeCameraApi(Camera camera)
        {
            CanonLegacyCameraApi? api = null;
            try
            {
                // Taken inside the try, so the finally always releases it.
                await _cameraInitializationSemaphore.WaitAsync();

                // Non-severe SDK errors are ignored while the camera is being opened; the finally
                // reattaches the handler on both success and failure.
                ErrorHandler.NonSevereErrorHappened -= ErrorHandlerOnNonSevereErrorHappened;
                api = new CanonLegacyCameraApi(camera);
                await api.Initialize().ConfigureAwait(false);

                // The check comes after Initialize, so a second camera is opened first; the
                // exception then disposes it and leads to a full SDK restart.
                if (_cameras.Count > 0)
                {
                    throw new InvalidOperationException("Multiple cameras are not supported currently");
                }

                // The controller is subscribed to before it is added, so its disposal always
                // removes it from _cameras.
                var controller = new Models.CameraController(api);
                controller.Disposed += OnCameraControllerDisposed;
                _cameras.Add(controller);
                OnCameraAdded(controller);

                Log.Information("Initialized Camera API {CameraName} {ID}", api.CameraName, api.CameraIdentifier);
            }
            catch (Exception ex)
            {
                api?.Dispose();
                ReinitializeLowLevelCanonApi(ex);
            }
            finally
            {
                ErrorHandler.NonSevereErrorHappened += ErrorHandlerOnNonSevereErrorHappened;
                _cameraInitializationSemaphore.Release();
            }
        }

        /// <summary>
        /// Keeps _cameras in step with controllers disposed from anywhere, including the error
        /// handlers and SDK restarts.
        /// </summary>
        private void OnCameraControllerDisposed(IDisposableExtended sender)
        {
            _cameras.Remove((Models.CameraController)sender);
        }
    }
}
