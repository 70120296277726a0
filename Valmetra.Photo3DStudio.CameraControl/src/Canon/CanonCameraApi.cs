/*
 * Assembles the Canon camera facade. The constructor builds four providers around one shared
 * low-level camera and links its disposal to this object. OnInitializing prepares the camera,
 * loads the available exposure values, then passes the providers to InitializeComponents, after
 * which the identifier and name become readable. Disposing the low-level camera disposes this
 * object, and disposing this object disposes the camera.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    using System.Threading.Tasks;
    using EDSDK.Wrapper;
    using Interfaces;
    using Valmetra.Photo3DStudio.Common;
    using Valmetra.Photo3DStudio.Common.Interfaces;

    /// <summary>
    /// A Canon specific camera api
    /// </summary>
    public class CanonCameraApi : ComponentBasedDeviceApiBase, ICameraApi
    {
        /// <summary>
        /// Shared by every provider; this class disposes it in Dispose.
        /// </summary>
        private readonly CanonCameraLowLevelApi _canonCamera;
        private readonly CanonPhotoShootingProvider _photoShootingProvider;
        private readonly CanonBasicPhotoShootingSettingsProvider _basicPhotoShootingSettingsProvider;
        private readonly CanonLiveViewProvider _liveViewProvider;
        private readonly CanonVideoRecordingProvider _videoRecordingProvider;

        /// <summary>
        /// Set only at the end of OnInitializing, so it stays false if any earlier step there
        /// throws.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Valmetra.Photo3DStudio.CameraControl.Canon.CanonCameraApi"/> class.
        /// </summary>
        /// <param name="canonCamera">The canon camera.</param>
        public CanonCameraApi(CanonCameraLowLevelApi canonCamera)
        {
            _canonCamera = canonCamera;
            _photoShootingProvider = new CanonPhotoShootingProvider(_canonCamera);
            _basicPhotoShootingSettingsProvider = new CanonBasicPhotoShootingSettingsProvider(_canonCamera);
            _liveViewProvider = new CanonLiveViewProvider(_canonCamera);
            _videoRecordingProvider = new CanonVideoRecordingProvider(_canonCamera);

            // Disposal of the camera from elsewhere reaches this API through
            // CanonCameraOnDisposed.
            _canonCamera.Disposed += CanonCameraOnDisposed;
        }

        public string CameraIdentifier
        {
            get
            {
                // Throws rather than returning a possibly unset port name before initialization.
                if (!_isInitialized)
                {
                    throw new System.InvalidOperationException(
                        $"Property {nameof(CameraIdentifier)} is not accessible before camera initialization");
                }

                return _canonCamera.PortName;
            }
        }

        public string CameraName
        {
            get
            {
                if (!_isInitialized)
                {
                    throw new System.InvalidOperationException(
                        $"Property {nameof(CameraName)} is not accessible before camera initialization");
                }

                return _canonCamera.DeviceName;
            }
        }

        public CanonCameraLowLevelApi LowLevelApi => _canonCamera;

        protected override async Task OnInitializing()
        {
            await _canonCamera.Initialize().ConfigureAwait(false);
            await _canonCamera.SetSetting(CanonNativeEnums.PropertyType.SaveTo, 2u)
                .ConfigureAwait(false);
            await _canonCamera.SetCapacity(4096, int.MaxValue).ConfigureAwait(false);

            // Runs before InitializeComponents so the available-value lists are already filled
            // when the components are initialized.
            await _basicPhotoShootingSettingsProvider.InitializeAvailableValues().ConfigureAwait(false);

            InitializeComponents(
                _photoShootingProvider,
                _basicPhotoShootingSettingsProvider,
                _liveViewProvider,
                _videoRecordingProvider);

            _isInitialized = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the camera is disposed here; the providers are not disposed directly.
                _canonCamera?.Dispose();
            }
        }

        private void CanonCameraOnDisposed(IDisposableExtended sender)
        {
            Dispose();
        }
    }
}
