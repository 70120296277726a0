/*
 * Adapts one legacy-wrapper Camera to the ICameraApi interface by building three components around
 * that same camera and registering them once the session is set up. OnInitializing opens the
 * session, sends saved images to the computer, sets the capacity, loads the available
 * shooting-setting values, and then hands the components to InitializeComponents. When the camera
 * reports a shutdown, the class logs a warning and disposes the API.
 */
using System.Threading.Tasks;
using OneOf;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.LegacyCanon.Components;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Serilog;
using API = Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API;
using SDKObjectEventID = Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK.ObjectEventID;
using SDKStateEventID = Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK.StateEventID;
using SDKPropertyID = Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK.PropertyID;

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon
{
    public class CanonLegacyCameraApi : ComponentBasedDeviceApiBase, ICameraApi
    {
        private readonly Camera _canonCamera;
        private readonly CanonLegacyPhotoShootingProvider _photoShootingProvider;
        private readonly CanonLegacyBasicPhotoShootingSettingsProvider _basicPhotoShootingSettingsProvider;
        private readonly CanonLegacyLiveViewProvider _liveViewProvider;

        /// <summary>
        /// The components are created here but not initialized, and the camera session is not
        /// opened until OnInitializing runs. The name and identifier are read from the wrapper
        /// object up front.
        /// </summary>
        public CanonLegacyCameraApi(API.Base.Camera canonCamera)
        {
            _canonCamera = canonCamera;
            _photoShootingProvider = new CanonLegacyPhotoShootingProvider(_canonCamera);
            _basicPhotoShootingSettingsProvider = new CanonLegacyBasicPhotoShootingSettingsProvider(_canonCamera);
            _liveViewProvider = new CanonLegacyLiveViewProvider(_canonCamera);

            CameraName = _canonCamera.DeviceName;
            CameraIdentifier = _canonCamera.ID.ToString();

            _canonCamera.CameraHasShutdown += CanonCameraOnCameraHasShutdown;
        }

        protected override async Task OnInitializing()
        {
            // Each blocking wrapper call is run on the thread pool with Task.Run and awaited in
            // turn, so the session is open before the settings that follow are written.
            await Task.Run(() => _canonCamera.OpenSession()).ConfigureAwait(false);
            await Task.Run(() => _canonCamera.SetSetting(SDKPropertyID.SaveTo, (int)SaveTargetType.Computer))
                .ConfigureAwait(false);
            await Task.Run(() => _canonCamera.SetCapacity(4096, int.MaxValue)).ConfigureAwait(false);

            // The available values are loaded before the components are registered, so the
            // settings provider's lists are already filled when InitializeComponents receives it.
            await _basicPhotoShootingSettingsProvider.InitializeAvailableValues().ConfigureAwait(false);

            InitializeComponents(new IDeviceApiComponent[]
            {
                _photoShootingProvider,
                _basicPhotoShootingSettingsProvider,
                _liveViewProvider,
            });

            // These handlers only log object and state events, and each run of initialization
            // attaches them again.
            _canonCamera.ObjectChanged += (sender, id, reference) =>
                Log.Information("ObjectChanged {Id} {Reference}", id, reference);
            _canonCamera.StateChanged += (sender, id, parameter) =>
                Log.Information("StateChanged {ID} {Param}", id, parameter);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the API disposes the wrapped camera, which all three components share.
                _canonCamera?.Dispose();
            }
        }
        
        private void CanonCameraOnCameraHasShutdown(API.Base.Camera sender)
        {
            Log.Warning("Disconnected camera {Camera}", sender.GetLogInfoObject());
            base.Dispose();
        }

        public string CameraName { get; }

        public string CameraIdentifier { get; }
    }
}
