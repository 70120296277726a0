/*
 * Fake camera assembled from in-memory components. The constructor creates the settings provider,
 * the photo-shooting provider and the live-view provider. The settings provider instance is passed
 * to the photo-shooting provider, so both share the same exposure settings. The given name serves
 * as both display name and identifier. The components are handed to the base class through
 * InitializeComponents only when OnInitializing runs.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Fake
{
    public class FakeCameraApi : ComponentBasedDeviceApiBase, ICameraApi
    {
        private readonly FakePhotoShootingProvider _photoShootingProvider;
        private readonly FakeBasicPhotoShootingSettingsProvider _basicPhotoShootingSettingsProvider;
        private readonly FakeLiveViewProvider _liveViewProvider;

        public FakeCameraApi(string cameraName)
        {
            CameraName = cameraName;
            CameraIdentifier = cameraName;
            _basicPhotoShootingSettingsProvider = new FakeBasicPhotoShootingSettingsProvider();
            // Receives the same settings instance that OnInitializing registers, so setting
            // changes made through the API reach the shooting provider.
            _photoShootingProvider = new FakePhotoShootingProvider(_basicPhotoShootingSettingsProvider, cameraName);
            _liveViewProvider = new FakeLiveViewProvider(cameraName);
        }

        public string CameraName { get; }
        public string CameraIdentifier { get; }

        protected override Task OnInitializing()
        {
            // All three components are registered in one call. GetComponent lookups such as those
            // made by CameraController rely on this registration.
            InitializeComponents(_basicPhotoShootingSettingsProvider, _photoShootingProvider, _liveViewProvider);
            return Task.CompletedTask;
        }
    }
}
