/*
 * Exposes a Nikon camera's shutter speed, aperture and ISO as lists of NikonCameraPropertyValue,
 * and lets callers read, set and observe them. InitializeAvailableValues reads each capability's
 * enum once and caches its entries, each tagged with its position in that enum. Getters read the
 * camera's current index and look it up in the cached list. Setters write a cached entry's index
 * back through a read-modify-write of the live enum. The device's CapabilityValueChanged event,
 * subscribed in the constructor and removed in Dispose, re-reads the changed setting and raises
 * the matching event; getters fail until InitializeAvailableValues has run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nikon;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Nikon.Extensions;
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon
{
    internal class NikonBasicPhotoShootingSettingsProvider : NikonCameraApiComponentBase, IBasicPhotoShootingSettingsProvider
    {
        public NikonBasicPhotoShootingSettingsProvider(NikonDevice device) : base(device)
        {
            device.CapabilityValueChanged += DeviceOnCapabilityValueChanged;
        }

        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> ShutterSpeedChanged;

        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> ApertureChanged;

        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> IsoChanged;

        /// <summary>
        /// Null until InitializeAvailableValues runs; afterwards an array whose entries' EnumIndex
        /// equals their position in the camera's enum.
        /// </summary>
        public IEnumerable<ICameraPropertyValue> AvailableShutterSpeedValues { get; private set; }

        public IEnumerable<ICameraPropertyValue> AvailableApertureValues { get; private set; }

        public IEnumerable<ICameraPropertyValue> AvailableIsoValues { get; private set; }

        /// <summary>
        /// The three enums are read one after another, and the properties are assigned only after
        /// all reads succeed, so if any read throws, none of the lists is replaced.
        /// </summary>
        public async Task InitializeAvailableValues()
        {
            var shutterSpeedEnum = await Camera.GetEnumAsync(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed)
                .ConfigureAwait(false);
            var apertureEnum = await Camera.GetEnumAsync(eNkMAIDCapability.kNkMAIDCapability_Aperture)
                .ConfigureAwait(false);
            var isoEnum = await Camera
                .GetEnumAsync(eNkMAIDCapability.kNkMAIDCapability_Sensitivity)
                .ConfigureAwait(false);

            // ToArray materializes the lazy ConvertSourceEnum iterator here, so later lookups
            // never read the NikonEnum again.
            AvailableShutterSpeedValues = ConvertSourceEnum(shutterSpeedEnum).ToArray();
            AvailableApertureValues = ConvertSourceEnum(apertureEnum).ToArray();
            AvailableIsoValues = ConvertSourceEnum(isoEnum).ToArray();
        }

        public Task SetShutterSpeed(ICameraPropertyValue shutterSpeed)
        {
            // Only values produced by this provider carry the EnumIndex needed to pick the camera
            // entry; any other ICameraPropertyValue, including null, fails the pattern and throws.
            if (shutterSpeed is NikonCameraPropertyValue nikonProperty)
            {
                return SetEnumIndexAsync(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed,
                    nikonProperty.EnumIndex);
            }

            throw new InvalidCameraPropertyValueException("Format should be of type NikonCameraPropertyValue");
        }

        public Task SetAperture(ICameraPropertyValue aperture)
        {
            if (aperture is NikonCameraPropertyValue nikonProperty)
            {
                return SetEnumIndexAsync(eNkMAIDCapability.kNkMAIDCapability_Aperture,
                    nikonProperty.EnumIndex);
            }

            throw new InvalidCameraPropertyValueException("Format should be of type NikonCameraPropertyValue");
        }

        public Task SetIso(ICameraPropertyValue iso)
        {
            if (iso is NikonCameraPropertyValue nikonProperty)
            {
                return SetEnumIndexAsync(eNkMAIDCapability.kNkMAIDCapability_Sensitivity,
                    nikonProperty.EnumIndex);
            }

            throw new InvalidCameraPropertyValueException("Format should be of type NikonCameraPropertyValue");
        }

        public async Task<ICameraPropertyValue> GetShutterSpeed()
        {
            var index = await GetEnumIndexAsync(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed)
                .ConfigureAwait(false);
            // Cast throws ArgumentNullException while the list is still null, and Single throws
            // InvalidOperationException when no cached entry, or more than one, has the camera's
            // current index.
            return AvailableShutterSpeedValues.Cast<NikonCameraPropertyValue>().Single(v => v.EnumIndex == index);
        }

        public async Task<ICameraPropertyValue> GetAperture()
        {
            var index = await GetEnumIndexAsync(eNkMAIDCapability.kNkMAIDCapability_Aperture)
                .ConfigureAwait(false);
            return AvailableApertureValues.Cast<NikonCameraPropertyValue>().Single(v => v.EnumIndex == index);
        }

        public async Task<ICameraPropertyValue> GetIso()
        {
            var index = await GetEnumIndexAsync(eNkMAIDCapability
                    .kNkMAIDCapability_Sensitivity)
                .ConfigureAwait(false);
            return AvailableIsoValues.Cast<NikonCameraPropertyValue>().Single(v => v.EnumIndex == index);
        }

        public void Dispose()
        {
            Camera.CapabilityValueChanged -= DeviceOnCapabilityValueChanged;
        }

        /// <summary>
        /// Capabilities other than the three handled ones fall through the switch with no effect.
        /// Each case awaits a fresh read, so the raised event carries the value the camera reports
        /// at that moment, mapped through the cached list.
        /// </summary>
        private async void DeviceOnCapabilityValueChanged(NikonDevice sender, eNkMAIDCapability capability)
        {
            try
            {
                switch (capability)
                {
                    case eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed:
                        var shutter = await GetShutterSpeed().ConfigureAwait(false);
                        ShutterSpeedChanged?.Invoke(this, shutter);
                        break;
                    case eNkMAIDCapability.kNkMAIDCapability_Aperture:
                        var aperture = await GetAperture().ConfigureAwait(false);
                        ApertureChanged?.Invoke(this, aperture);
                        break;
                    case eNkMAIDCapability.kNkMAIDCapability_Sensitivity:
                        var iso = await GetIso().ConfigureAwait(false);
                        IsoChanged?.Invoke(this, iso);
                        break;
                }
            }
            catch (System.ArgumentNullException)
            {
                // Value lists not initialized yet; no change is reported.
            }
            catch (System.InvalidOperationException)
            {
                // Current index not in the cached list; no change is reported.
            }
        }

        private async Task<int> GetEnumIndexAsync(eNkMAIDCapability capability)
        {
            // Only the Index of the freshly read enum is used; the names come from the cached
            // list.
            return (await Camera.GetEnumAsync(capability).ConfigureAwait(false)).Index;
        }

        /// <summary>
        /// The enum is read first, so the write sends the camera's own value list with only Index
        /// changed. For example, index 2 selects the third entry of the list as the camera reports
        /// it now, which matches the cached entry only while that list is unchanged.
        /// </summary>
        private async Task SetEnumIndexAsync(eNkMAIDCapability capability, int index)
        {
            var currentEnum = await Camera.GetEnumAsync(capability).ConfigureAwait(false);
            currentEnum.Index = index;

            await Camera.SetEnumAsync(capability, currentEnum).ConfigureAwait(false);
        }

        /// <summary>
        /// Lazily yields one value per enum entry, with the entry's position as EnumIndex; an enum
        /// of length 3 yields indices 0, 1 and 2, and an empty enum yields nothing.
        /// </summary>
        internal static IEnumerable<NikonCameraPropertyValue> ConvertSourceEnum(NikonEnum sourceEnum)
        {
            for (int i = 0; i < sourceEnum.Length; i++)
            {
                yield return new NikonCameraPropertyValue(i, (string)sourceEnum[i]);
            }
        }
    }
}
