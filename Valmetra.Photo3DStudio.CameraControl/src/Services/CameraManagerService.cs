/*
 * Maintains a reactive cache of connected CameraControllers that Canon and Nikon providers fill.
 * Each Reload method replaces a provider and routes its CameraAdded event to OnCameraAdded. That
 * handler caches the controller, hooks its Disposed event and gives its shooting component the
 * current SaveMedia. Every change to the cache invalidates commands. When a controller is
 * disposed, it is removed, and a Nikon camera's disposal rebuilds the Nikon provider unless that
 * provider is itself disposing a camera.
 */
using System;
using System.Reactive.Linq;
using Catel.MVVM;
using DynamicData;
using Valmetra.Photo3DStudio.CameraControl.Canon;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.LegacyCanon;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Nikon;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Services
{
    public class CameraManagerService : ICameraManagerService, IDisposable
    {
        private readonly SourceCache<CameraController, CameraController> _cameras;
        private CameraProviderBase _canonCameraProvider;
        private NikonCameraProvider _nikonCameraProvider;
        private CameraSaveMedia _cameraSaveMedia;

        public CameraManagerService(ICommandManager commandManager)
        {
            // The key selector returns the controller itself, so each instance is its own key and
            // adding the same instance again updates rather than duplicates.
            _cameras = new SourceCache<CameraController, CameraController>(c => c);
            // Runs on every change set, whether an add or a removal, so command CanExecute states
            // are re-evaluated.
            Cameras.Connect().Subscribe(_ =>
            {
                commandManager.InvalidateCommands();
            });
        }

        public IObservableCache<CameraController, CameraController> Cameras => _cameras;

        public CameraSaveMedia SaveMedia
        {
            get => _cameraSaveMedia;
            set
            {
                _cameraSaveMedia = value;
                // Setting pushes the value to the cameras cached now; cameras added later receive
                // it in OnCameraAdded.
                foreach (var camera in Cameras.Items)
                {
                    camera.CameraApi.GetComponent<IPhotoShootingProvider>().SaveMedia = _cameraSaveMedia;
                }
            }
        }

        /// <summary>
        /// Read only in ReloadEdsdk, so a change takes effect at the next Canon reload.
        /// </summary>
        public bool IsUsingLegacyCanonWrapper { get; set; }

        public void ReloadEdsdk(string edsdkVersion)
        {
            Log.Information("Starting reloading Canon SDK using EDSDK {Version}", edsdkVersion);

            if (_canonCameraProvider != null)
            {
                Log.Information("Disposing old CanonCameraProvider");
                _canonCameraProvider.Dispose();
                // Blocks the calling thread for one second before the new provider is created.
                System.Threading.Thread.Sleep(1000);
            }

            Log.Information("Loading Canon SDK using EDSDK {Version}", edsdkVersion);

            _canonCameraProvider = !IsUsingLegacyCanonWrapper
                ? new CanonCameraProvider(edsdkVersion)
                : new CanonLegacyCameraProvider(edsdkVersion);

            _canonCameraProvider.CameraAdded += (sender, cameraController) => OnCameraAdded(cameraController);

            // The Canon provider is started explicitly here; ReloadNikon makes no equivalent call.
            _canonCameraProvider.StartMonitoringDevices();
        }

        public void ReloadNikon()
        {
            _nikonCameraProvider?.Dispose();
            _nikonCameraProvider = new NikonCameraProvider();
            _nikonCameraProvider.CameraAdded += (sender, cameraController) => OnCameraAdded(cameraController);
        }

        public void Dispose()
        {
            _canonCameraProvider?.Dispose();
            _nikonCameraProvider?.Dispose();
            Log.Information("Disposing CameraManagerService");
        }

        /// <summary>
        /// Order matters: the controller is cached before its Disposed handler is attached.
        /// </summary>
        private void OnCameraAdded(CameraController cameraController)
        {
            _cameras.AddOrUpdate(cameraController);
            cameraController.Disposed += CameraControllerOnDisposed;
            cameraController.CameraApi.GetComponent<IPhotoShootingProvider>().SaveMedia = SaveMedia;
        }

        private void CameraControllerOnDisposed(Valmetra.Photo3DStudio.Common.Interfaces.IDisposableExtended sender)
        {
            var cameraController = (CameraController)sender;
            _cameras.RemoveKey(cameraController);

            // _nikonCameraProvider is read without a null check, so ReloadNikon must have run
            // before any controller, Canon included, is disposed.
            if (_nikonCameraProvider.IsDisposingCamera)
            {
                return;
            }

            // Only a Nikon camera's disposal rebuilds the Nikon provider; Canon controllers are
            // just removed.
            if (cameraController.CameraApi is NikonCameraApi)
            {
                ReloadNikon();
            }
        }
    }
}
