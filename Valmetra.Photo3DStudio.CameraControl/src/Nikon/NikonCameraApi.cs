/*
 * Builds the Nikon implementation of ICameraApi for one NikonDevice by creating its photo shooting
 * and settings components, plus a live view component for models other than the Z6 and Z7. During
 * initialization it fills their value lists and then registers them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nikon;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon
{
    public class NikonCameraApi : ComponentBasedDeviceApiBase, ICameraApi
    {
        private readonly NikonDevice _nikonDevice;
        private readonly NikonPhotoShootingProvider _nikonPhotoShootingProvider;
        private readonly NikonBasicPhotoShootingSettingsProvider _nikonBasicPhotoShootingSettingsProvider;
        private readonly NikonLiveViewProvider _nikonLiveViewProvider;
        public NikonCameraApi(NikonDevice nikonDevice)
        {
            _nikonDevice = nikonDevice;
            _nikonPhotoShootingProvider = new NikonPhotoShootingProvider(_nikonDevice);
            _nikonBasicPhotoShootingSettingsProvider = new NikonBasicPhotoShootingSettingsProvider(_nikonDevice);
            // The name gets a "Nikon " prefix, so the live view check compares prefixed names; a
            // device named Z6 becomes "Nikon Z6" and gets no live view provider.
            CameraName = "Nikon " + _nikonDevice.Name;
            // The device Id as a string is the key NikonCameraProvider uses to store and later
            // remove this camera's controller.
            CameraIdentifier = _nikonDevice.Id.ToString();
            
            // Currently hardcoded unsupport z6/z7
            if (CameraName != "Nikon Z6" && CameraName != "Nikon Z7")
            {
                _nikonLiveViewProvider = new NikonLiveViewProvider(_nikonDevice);
            }
        }

        public string CameraName { get; }
        public string CameraIdentifier { get; }



        /// <summary>
        /// Value lists are filled before InitializeComponents, so the components are registered
        /// with their formats and setting lists ready. The list holds two components, or three when
        /// a live view provider exists.
        /// </summary>
        protected override async Task OnInitializing()
        {
            await _nikonPhotoShootingProvider.InitializeAvailableImageSetFormats().ConfigureAwait(false);
            await _nikonBasicPhotoShootingSettingsProvider.InitializeAvailableValues().ConfigureAwait(false);
            var components = new List<ICameraApiComponent>()
            {
                _nikonPhotoShootingProvider, _nikonBasicPhotoShootingSettingsProvider
            };
            if (_nikonLiveViewProvider != null)
            {
                components.Add(_nikonLiveViewProvider);
            }
            InitializeComponents(components);
        }
    }
}
