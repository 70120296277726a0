/*
 * Exposes the camera's shutter speed, aperture and ISO as ICameraPropertyValue objects over the
 * Canon low-level API given to the constructor. Each setting maps to one native property type (Tv,
 * Av, IsoSpeed). Getters read the raw UInt32 from the camera and convert it through the matching
 * value class, and setters unwrap a Canon value and write its raw Value back.
 * InitializeAvailableValues must run before the Available* properties are read, since they stay
 * null until then; CanonCameraApi calls it during initialization. Camera change notifications
 * become typed events by re-reading the changed setting, and Dispose detaches that handler.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Exceptions;
    using Interfaces;
    using EDSDK.Wrapper;
    using EDSDK.Wrapper.Helpers;
    using Valmetra.Photo3DStudio.Common;

    internal class CanonBasicPhotoShootingSettingsProvider : CanonCameraApiComponentBase, IBasicPhotoShootingSettingsProvider
    {
        public CanonBasicPhotoShootingSettingsProvider(CanonCameraLowLevelApi camera)
            : base(camera)
        {
            // Subscribed here and removed only in Dispose, so the provider keeps receiving camera
            // notifications until it is disposed.
            camera.PropertyChanged += CameraOnPropertyChanged;
        }

        /// <summary>
        /// Raised from CameraOnPropertyChanged after a ConfigureAwait(false) read, so handlers
        /// should not assume they run on the caller's synchronization context.
        /// </summary>
        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> ShutterSpeedChanged;
        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> ApertureChanged;
        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> IsoChanged;

        public IEnumerable<ICameraPropertyValue> AvailableShutterSpeedValues { get; private set; }
        public IEnumerable<ICameraPropertyValue> AvailableApertureValues { get; private set; }
        public IEnumerable<ICameraPropertyValue> AvailableIsoValues { get; private set; }

        /// <summary>
        /// The three lists are queried one after another, and no property is assigned until all
        /// three awaits finish, so a failed query leaves every list unchanged.
        /// </summary>
        public async Task InitializeAvailableValues()
        {
            var availableShutterSpeedValues =
                await Camera.GetSettingsList(CanonNativeEnums.PropertyType.Tv).ConfigureAwait(false);
            var availableApertureValues = await Camera.GetSettingsList(CanonNativeEnums.PropertyType.Av).ConfigureAwait(false);
            var availableIsoValues = await Camera.GetSettingsList(CanonNativeEnums.PropertyType.IsoSpeed).ConfigureAwait(false);

            // Each index from the camera's list becomes a value object, and entries whose ToString
            // is "unknown" are dropped, so the result can be shorter than the camera's list;
            // ToArray fixes the result so later enumeration does not repeat the conversion.
            AvailableShutterSpeedValues = availableShutterSpeedValues.GetIndexes().Select(CanonShutterSpeedCameraPropertyValue.GetCameraPropertyValue).Where(tv => tv.ToString() != "unknown").ToArray();
            AvailableApertureValues = availableApertureValues.GetIndexes().Select(CanonApertureCameraPropertyValue.GetCameraPropertyValue).Where(av => av.ToString() != "unknown").ToArray();
            AvailableIsoValues = availableIsoValues.GetIndexes().Select(CanonIsoCameraPropertyValue.GetCameraPropertyValue).Where(iso => iso.ToString() != "unknown").ToArray();
        }

        public Task SetShutterSpeed(ICameraPropertyValue shutterSpeed)
        {
            // Only Canon value objects carry the raw camera index in Value; null or any other
            // ICameraPropertyValue implementation falls through to the throw.
            if (shutterSpeed is CanonCameraPropertyValueBase value)
            {
                return Camera.SetSetting(CanonNativeEnums.PropertyType.Tv, value.Value);
            }

            throw new InvalidCameraPropertyValueException($"Format should be of type \"{nameof(CanonCameraImageSetFormat)}\"");
        }

        public Task SetAperture(ICameraPropertyValue aperture)
        {
            if (aperture is CanonCameraPropertyValueBase value)
            {
                return Camera.SetSetting(CanonNativeEnums.PropertyType.Av, value.Value);
            }

            throw new InvalidCameraPropertyValueException($"Format should be of type \"{nameof(CanonCameraImageSetFormat)}\"");
        }

        public Task SetIso(ICameraPropertyValue iso)
        {
            if (iso is CanonCameraPropertyValueBase value)
            {
                return Camera.SetSetting(CanonNativeEnums.PropertyType.IsoSpeed, value.Value);
            }

            throw new InvalidCameraPropertyValueException($"Format should be of type \"{nameof(CanonCameraImageSetFormat)}\"");
        }

        public async Task<ICameraPropertyValue> GetShutterSpeed()
        {
            // The camera returns the current setting as a raw UInt32 index, which the value class
            // converts into the same type used for the AvailableShutterSpeedValues entries.
            var shutterSpeedIndex = await Camera.GetUInt32Setting(CanonNativeEnums.PropertyType.Tv).ConfigureAwait(false);
            return CanonShutterSpeedCameraPropertyValue.GetCameraPropertyValue(shutterSpeedIndex);
        }

        public async Task<ICameraPropertyValue> GetAperture()
        {
            var apertureIndex = await Camera.GetUInt32Setting(CanonNativeEnums.PropertyType.Av).ConfigureAwait(false);
            return CanonApertureCameraPropertyValue.GetCameraPropertyValue(apertureIndex);
        }

        public async Task<ICameraPropertyValue> GetIso()
        {
            var isoIndex = await Camera.GetUInt32Setting(CanonNativeEnums.PropertyType.IsoSpeed).ConfigureAwait(false);
            return CanonIsoCameraPropertyValue.GetCameraPropertyValue(isoIndex);
        }

        public void Dispose()
        {
            // Without this the camera's event would keep a reference to the provider and keep
            // invoking it.
            Camera.PropertyChanged -= CameraOnPropertyChanged;
        }

        /// <summary>
        /// The notification says only which property changed, so the new value is fetched from the
        /// camera before the matching event is raised; other property types are ignored.
        /// </summary>
        private async Task CameraOnPropertyChanged(CanonCameraLowLevelApi sender, CanonNativeEnums.PropertyType propertyType)
        {
            switch (propertyType)
            {
                case CanonNativeEnums.PropertyType.Tv:
                    var shutterSpeedPropertyValue = await GetShutterSpeed().ConfigureAwait(false);
                    ShutterSpeedChanged?.Invoke(this, shutterSpeedPropertyValue);
                    break;
                case CanonNativeEnums.PropertyType.Av:
                    var aperturePropertyValue = await GetAperture().ConfigureAwait(false);
                    ApertureChanged?.Invoke(this, aperturePropertyValue);
                    break;
                case CanonNativeEnums.PropertyType.IsoSpeed:
                    var isoPropertyValue = await GetIso().ConfigureAwait(false);
                    IsoChanged?.Invoke(this, isoPropertyValue);
                    break;
            }
        }
    }
}
