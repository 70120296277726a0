/*
 * Exposes a camera's shutter speed, aperture and ISO through the shared settings interface, on top
 * of the legacy wrapper's Camera. InitializeAvailableValues loads the choices the camera offers,
 * and the Set and Get methods convert between interface values and the camera's integer codes. A
 * PropertyChanged subscription made in the constructor re-reads a setting whenever the camera
 * reports a change and raises the matching event. Dispose removes that subscription.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.Common;
using API = Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API;
using SDK = Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;

#nullable enable

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon
{
    internal class CanonLegacyBasicPhotoShootingSettingsProvider :
        CanonLegacyCameraApiComponentBase,
        IBasicPhotoShootingSettingsProvider
    {
        /// <summary>
        /// The subscription is made at once, so change events can fire before
        /// InitializeAvailableValues has run; the handler does not use the available-value lists.
        /// </summary>
        public CanonLegacyBasicPhotoShootingSettingsProvider(API.Base.Camera camera)
            : base(camera)
        {
            camera.PropertyChanged += CameraOnPropertyChanged;
        }

        /// <summary>
        /// Unset until InitializeAvailableValues completes. The Where/Select chain is deferred, so
        /// the conversion runs again each time a caller enumerates the sequence.
        /// </summary>
        public IEnumerable<ICameraPropertyValue> AvailableShutterSpeedValues { get; private set; }

        public IEnumerable<ICameraPropertyValue> AvailableApertureValues { get; private set; }

        public IEnumerable<ICameraPropertyValue> AvailableIsoValues { get; private set; }
        
        public async Task InitializeAvailableValues()
        {
            // The three lists are fetched one after another, so each camera query finishes before
            // the next starts.
            var tvs = await Camera.GetSettingsListAsync(SDK.PropertyID.Tv).ConfigureAwait(false);
            var avs = await Camera.GetSettingsListAsync(SDK.PropertyID.Av).ConfigureAwait(false);
            var isos = await Camera.GetSettingsListAsync(SDK.PropertyID.ISOSpeed).ConfigureAwait(false);

            // Entries whose text is "N/A" are dropped before conversion, so they never reach
            // callers as selectable values.
            AvailableShutterSpeedValues =
                tvs.Where(tv => tv.ToString() != "N/A")
                    .Select(CanonLegacyShutterSpeedCameraPropertyValue.GetCameraPropertyValue);
            AvailableApertureValues =
                avs.Where(av => av.ToString() != "N/A")
                    .Select(CanonLegacyApertureCameraPropertyValue.GetCameraPropertyValue);
            AvailableIsoValues = isos.Where(iso => iso.ToString() != "N/A")
                .Select(CanonLegacyIsoCameraPropertyValue.GetCameraPropertyValue);
        }

        /// <summary>
        /// Only values derived from CanonLegacyCameraPropertyValueBase carry the raw camera code,
        /// so any other ICameraPropertyValue is rejected. The method is not async, so the exception
        /// is thrown by the call itself rather than stored in the returned Task.
        /// </summary>
        public Task SetShutterSpeed(ICameraPropertyValue shutterSpeed) =>
            shutterSpeed is CanonLegacyCameraPropertyValueBase propertyValue
                ? Camera.SetSettingAsync(SDK.PropertyID.Tv, propertyValue.CameraValue.IntValue)
                : throw new InvalidCameraPropertyValueException(
                    "Format should be of type \"CanonCameraImageSetFormat\"");

        public Task SetAperture(ICameraPropertyValue aperture) =>
            aperture is CanonLegacyCameraPropertyValueBase propertyValue
                ? Camera.SetSettingAsync(SDK.PropertyID.Av, propertyValue.CameraValue.IntValue)
                : throw new InvalidCameraPropertyValueException(
                    "Format should be of type \"CanonCameraImageSetFormat\"");

        public Task SetIso(ICameraPropertyValue iso) =>
            iso is CanonLegacyCameraPropertyValueBase propertyValue
                ? Camera.SetSettingAsync(SDK.PropertyID.ISOSpeed, propertyValue.CameraValue.IntValue)
                : throw new InvalidCameraPropertyValueException(
                    "Format should be of type \"CanonCameraImageSetFormat\"");


        /// <summary>
        /// Reads the live raw code from the camera on every call, with no caching, and converts it
        /// with the same mapper used for the available lists.
        /// </summary>
        public async Task<ICameraPropertyValue?> GetShutterSpeed()
        {
            var shutterSpeedValue = await Camera.GetInt32SettingAsync(SDK.PropertyID.Tv).ConfigureAwait(false);
            return CanonLegacyShutterSpeedCameraPropertyValue.GetCameraPropertyValue(shutterSpeedValue);
        }

        public async Task<ICameraPropertyValue?> GetAperture()
        {
            var apertureValue = await Camera.GetInt32SettingAsync(SDK.PropertyID.Av).ConfigureAwait(false);
            return CanonLegacyApertureCameraPropertyValue.GetCameraPropertyValue(apertureValue);
        }

        public async Task<ICameraPropertyValue?> GetIso()
        {
            var isoValue = await Camera.GetInt32SettingAsync(SDK.PropertyID.ISOSpeed).ConfigureAwait(false);
            return CanonLegacyIsoCameraPropertyValue.GetCameraPropertyValue(isoValue);
        }

        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue>? ShutterSpeedChanged;
        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue>? ApertureChanged;
        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue>? IsoChanged;

        /// <summary>
        /// Only unsubscribes; the camera itself is disposed by CanonLegacyCameraApi.
        /// </summary>
        public void Dispose()
        {
            Camera.PropertyChanged -= CameraOnPropertyChanged;
        }

        /// <summary>
        /// The handler is async void, so no caller could observe an exception from it; the
        /// catch-all keeps a failed read from escaping unhandled. The event ID and parameter are
        /// ignored: the value is always re-read through the matching getter. Property IDs other
        /// than Tv, Av and ISOSpeed raise nothing.
        /// </summary>
        private async void CameraOnPropertyChanged(
            API.Base.Camera sender,
            SDK.PropertyEventID eventid,
            SDK.PropertyID propid,
            int parameter)
        {
            try
            {
                switch (propid)
                {
                    case SDK.PropertyID.Tv:
                    {
                        // Because of ConfigureAwait(false), the event may be raised on a
                        // thread-pool thread, and UI subscribers must marshal back themselves.
                        var shutterSpeedValue = await GetShutterSpeed().ConfigureAwait(false);
                        ShutterSpeedChanged?.Invoke(this, shutterSpeedValue);
                        break;
                    }
                    case SDK.PropertyID.Av:
                    {
                        var apertureValue = await GetAperture().ConfigureAwait(false);
                        ApertureChanged?.Invoke(this, apertureValue);
                        break;
                    }
                    case SDK.PropertyID.ISOSpeed:
                    {
                        var isoValue = await GetIso().ConfigureAwait(false);
                        IsoChanged?.Invoke(this, isoValue);
                        break;
                    }
                }
            }
            catch
            {
                // The camera may be busy or disconnecting; the change event is skipped.
            }
        }
    }
}
