/*
 * Turns raw uint aperture codes into value objects that carry a display name. The table is built
 * once, when the type first initializes, and each lookup is then a single dictionary read. Each
 * code has exactly one instance in the table, so looking up the same code twice returns the same
 * object. Several codes can still share one display string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    internal class CanonApertureCameraPropertyValue : CanonCameraPropertyValueBase
    {
        /// <summary>
        /// Written only by the static constructor and read-only afterwards, keyed by the raw code.
        /// </summary>
        private static readonly Dictionary<uint, CanonApertureCameraPropertyValue> AllValues;

        static CanonApertureCameraPropertyValue()
        {
            // Keys must stay unique. The collection initializer calls Add, so a repeated key
            // throws during type initialization, and every later use of the class then fails with
            // TypeInitializationException. Entry order does not matter for lookup; for example,
            // 0x80 and 0x85 sit between 0x23 and 0x24. Names may repeat: 0x0c and 0x0d both give
            // "1.2".
            Dictionary<uint, string> internalAllValues = new Dictionary<uint, string>
            {
                {0x00, "N/A"},
                {0x08, "1.0"},
                {0x0b, "1.1"},
                {0x0c, "1.2"},
                {0x0d, "1.2"},
                {0x10, "1.4"},
                {0x13, "1.6"},
                {0x14, "1.8"},
                {0x15, "1.8"},
                {0x18, "2.0"},
                {0x1b, "2.2"},
                {0x1c, "2.5"},
                {0x1d, "2.5"},
                {0x20, "2.8"},
                {0x23, "3.2"},
                {0x80, "3.3"},
                {0x85, "3.4"},
                {0x24, "3.5"},
                {0x25, "3.5"},
                {0x28, "4.0"},
                {0x2b, "4.5"},
                {0x2c, "4.5"},
                {0x2d, "5.0"},
                {0x30, "5.6"},
                {0x33, "6.3"},
                {0x34, "6.7"},
                {0x35, "7.1"},
                {0x38, "8.0"},
                {0x3b, "9.0"},
                {0x3c, "9.5"},
                {0x3d, "10"},
                {0x40, "11"},
                {0x43, "13"},
                {0x44, "13"},
                {0x45, "14"},
                {0x48, "16"},
                {0x4b, "18"},
                {0x4c, "19"},
                {0x4d, "20"},
                {0x50, "22"},
                {0x53, "25"},
                {0x54, "27"},
                {0x55, "29"},
                {0x58, "32"},
                {0x5b, "36"},
                {0x5c, "38"},
                {0x5d, "40"},
                {0x60, "45"},
                {0x63, "51"},
                {0x64, "54"},
                {0x65, "57"},
                {0x68, "64"},
                {0x6b, "72"},
                {0x6c, "76"},
                {0x6d, "80"},
                {0x70, "91"},
                {0xff, "Auto"},
                {0xffffffff, "unknown"}
            };

            // Creates every instance up front, so a lookup never allocates.
            AllValues = internalAllValues.ToDictionary(kv => kv.Key, kv => new CanonApertureCameraPropertyValue(kv.Key, kv.Value));
        }

        public CanonApertureCameraPropertyValue(uint value, string valueName) : base(value, valueName)
        {
        }

        public static CanonApertureCameraPropertyValue GetCameraPropertyValue(uint cameraValueInt)
        {
            // A code missing from the table, such as 0x01, throws KeyNotFoundException. Looking up
            // 0x20 returns the instance named "2.8".
            return AllValues[cameraValueInt];
        }
    }
}
