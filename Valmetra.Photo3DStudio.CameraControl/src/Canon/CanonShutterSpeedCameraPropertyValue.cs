/*
 * Turns raw uint shutter-speed codes into shared value objects with display names, built once at
 * type initialization and looked up by code. Names come in two written forms, such as "0''5" and
 * "1/4". The table also holds non-numeric entries, "N/A", "Auto", "Bulb" and "unknown", so callers
 * cannot assume a name parses as a number.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    internal class CanonShutterSpeedCameraPropertyValue : CanonCameraPropertyValueBase
    {
        /// <summary>
        /// Written only by the static constructor. Each code has one instance, so results for the
        /// same code compare equal by reference.
        /// </summary>
        private static readonly Dictionary<uint, CanonShutterSpeedCameraPropertyValue> AllValues;

        static CanonShutterSpeedCameraPropertyValue()
        {
            // Keys must stay unique; otherwise Add throws during type initialization and the class
            // becomes unusable. Names need not be unique: 0x14 and 0x15 both give "20''", 0x44 and
            // 0x45 both give "0''3", and 0x4c and 0x4d both give "1/6". Entries run in ascending
            // key order, ending with 0xffffffff, but lookup does not depend on that order.
            Dictionary<uint, string> internalAllValues = new Dictionary<uint, string>
            {
                {0x00, "N/A"},
                {0x04, "Auto"},
                {0x0c, "Bulb"},
                {0x10, "30''"},
                {0x13, "25''"},
                {0x14, "20''"},
                {0x15, "20''"},
                {0x18, "15''"},
                {0x1b, "13''"},
                {0x1c, "10''"},
                {0x1d, "10''"},
                {0x20, "8''"},
                {0x23, "6''"},
                {0x24, "6''"},
                {0x25, "5''"},
                {0x28, "4''"},
                {0x2b, "3''2"},
                {0x2c, "3''"},
                {0x2d, "2''5"},
                {0x30, "2''"},
                {0x33, "1''6"},
                {0x34, "1''5"},
                {0x35, "1''3"},
                {0x38, "1''"},
                {0x3b, "0''8"},
                {0x3c, "0''7"},
                {0x3d, "0''6"},
                {0x40, "0''5"},
                {0x43, "0''4"},
                {0x44, "0''3"},
                {0x45, "0''3"},
                {0x48, "1/4"},
                {0x4b, "1/5"},
                {0x4c, "1/6"},
                {0x4d, "1/6"},
                {0x50, "1/8"},
                {0x53, "1/10"},
                {0x54, "1/10"},
                {0x55, "1/13"},
                {0x58, "1/15"},
                {0x5b, "1/20"},
                {0x5c, "1/20"},
                {0x5d, "1/25"},
                {0x60, "1/30"},
                {0x63, "1/40"},
                {0x64, "1/45"},
                {0x65, "1/50"},
                {0x68, "1/60"},
                {0x6b, "1/80"},
                {0x6c, "1/90"},
                {0x6d, "1/100"},
                {0x70, "1/125"},
                {0x73, "1/160"},
                {0x74, "1/180"},
                {0x75, "1/200"},
                {0x78, "1/250"},
                {0x7b, "1/320"},
                {0x7c, "1/350"},
                {0x7d, "1/400"},
                {0x80, "1/500"},
                {0x83, "1/640"},
                {0x84, "1/750"},
                {0x85, "1/800"},
                {0x88, "1/1000"},
                {0x8b, "1/1250"},
                {0x8c, "1/1500"},
                {0x8d, "1/1600"},
                {0x90, "1/2000"},
                {0x93, "1/2500"},
                {0x94, "1/3000"},
                {0x95, "1/3200"},
                {0x98, "1/4000"},
                {0x9b, "1/5000"},
                {0x9c, "1/6000"},
                {0x9d, "1/6400"},
                {0xa0, "1/8000"},
                {0xffffffff, "unknown"}
            };

            // Wraps each code and name pair once, so later lookups allocate nothing.
            AllValues = internalAllValues.ToDictionary(kv => kv.Key, kv => new CanonShutterSpeedCameraPropertyValue(kv.Key, kv.Value));
        }

        public CanonShutterSpeedCameraPropertyValue(uint value, string valueName) : base(value, valueName)
        {
        }

        public static CanonShutterSpeedCameraPropertyValue GetCameraPropertyValue(uint cameraValueInt)
        {
            // An absent code, such as 0x01, throws KeyNotFoundException. Looking up 0x70 returns
            // the instance named "1/125".
            return AllValues[cameraValueInt];
        }
    }
}
