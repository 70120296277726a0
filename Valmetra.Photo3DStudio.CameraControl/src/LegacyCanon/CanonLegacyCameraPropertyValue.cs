/*
 * Wraps legacy SDK CameraValue entries for shutter speed, aperture and ISO as ICameraPropertyValue
 * objects. Each concrete class builds one instance per entry of its SDK value table once, during
 * type initialization, and both lookups return that cached instance. So a given CameraValue always
 * yields the same object, and reference comparison between results works. The int overload first
 * converts the raw SDK number through the table's GetValue, then uses the same dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon
{
    internal class CanonLegacyShutterSpeedCameraPropertyValue : CanonLegacyCameraPropertyValueBase
    {
        /// <summary>
        /// Private so instances can only come from the cache below.
        /// </summary>
        private CanonLegacyShutterSpeedCameraPropertyValue(CameraValue cameraValue) : base(cameraValue)
        {
        }

        /// <summary>
        /// ToDictionary throws if two table entries compare equal, and that would fail type
        /// initialization for this class.
        /// </summary>
        private static readonly IReadOnlyDictionary<CameraValue, CanonLegacyShutterSpeedCameraPropertyValue> AllValues = TvValues.Values.ToDictionary(tv => tv, tv => new CanonLegacyShutterSpeedCameraPropertyValue(tv));

        public static CanonLegacyShutterSpeedCameraPropertyValue GetCameraPropertyValue(CameraValue cameraValue)
        {
            // The dictionary indexer throws KeyNotFoundException for a value that is not in
            // TvValues.Values.
            return AllValues[cameraValue];
        }

        public static CanonLegacyShutterSpeedCameraPropertyValue GetCameraPropertyValue(int cameraValueInt)
        {
            // If GetValue returns something that is not a key in the cache, the next line throws
            // KeyNotFoundException.
            var cameraValue = TvValues.GetValue(cameraValueInt);
            return AllValues[cameraValue];
        }
    }

    /// <summary>
    /// Same caching pattern as the shutter-speed class, built over AvValues.
    /// </summary>
    internal class CanonLegacyApertureCameraPropertyValue : CanonLegacyCameraPropertyValueBase
    {
        private CanonLegacyApertureCameraPropertyValue(CameraValue cameraValue) : base(cameraValue)
        {
        }

        private static readonly IReadOnlyDictionary<CameraValue, CanonLegacyApertureCameraPropertyValue> AllValues = AvValues.Values.ToDictionary(av => av, av => new CanonLegacyApertureCameraPropertyValue(av));

        public static CanonLegacyApertureCameraPropertyValue GetCameraPropertyValue(CameraValue cameraValue)
        {
            return AllValues[cameraValue];
        }

        public static CanonLegacyApertureCameraPropertyValue GetCameraPropertyValue(int cameraValueInt)
        {
            var cameraValue = AvValues.GetValue(cameraValueInt);
            return AllValues[cameraValue];
        }
    }

    /// <summary>
    /// Same caching pattern, built over ISOValues.
    /// </summary>
    internal class CanonLegacyIsoCameraPropertyValue : CanonLegacyCameraPropertyValueBase
    {
        private CanonLegacyIsoCameraPropertyValue(CameraValue cameraValue) : base(cameraValue)
        {
        }

        private static readonly IReadOnlyDictionary<CameraValue, CanonLegacyIsoCameraPropertyValue> AllValues = ISOValues.Values.ToDictionary(iso => iso, iso => new CanonLegacyIsoCameraPropertyValue(iso));

        public static CanonLegacyIsoCameraPropertyValue GetCameraPropertyValue(CameraValue cameraValue)
        {
            return AllValues[cameraValue];
        }

        public static CanonLegacyIsoCameraPropertyValue GetCameraPropertyValue(int cameraValueInt)
        {
            var cameraValue = ISOValues.GetValue(cameraValueInt);
            return AllValues[cameraValue];
        }
    }

    internal abstract class CanonLegacyCameraPropertyValueBase : ICameraPropertyValue
    {
        /// <summary>
        /// Public so callers can reach the wrapped SDK value, for example to pass it back to the
        /// camera.
        /// </summary>
        public readonly CameraValue CameraValue;

        protected CanonLegacyCameraPropertyValueBase(CameraValue cameraValue)
        {
            CameraValue = cameraValue;
        }

        public string ValueName => CameraValue.StringValue;
    }
}
