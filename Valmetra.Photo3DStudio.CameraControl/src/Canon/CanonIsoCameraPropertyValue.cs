/*
 * Turns raw uint ISO codes into shared value objects with display names, built once at type
 * initialization and looked up by code. Unlike the aperture and shutter-speed tables, 0x00 here is
 * "Auto" rather than "N/A". No two keys in this table share a name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    internal class CanonIsoCameraPropertyValue : CanonCameraPropertyValueBase
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<uint, CanonIsoCameraPropertyValue> AllValues;

        static CanonIsoCameraPropertyValue()
        {
            // A duplicate key makes Add throw during type initialization, after which every use of
            // this class fails. Upper- and lower-case hex digits, as in 0xa0 and 0xA8, make no
            // difference to the key values.
            Dictionary<uint, string> internalAllValues = new Dictionary<uint, string>
            {
                {0x00, "Auto"},
                {0x28, "6"},
                {0x30, "12"},
                {0x38, "25"},
                {0x40, "50"},
                {0x48, "100"},
                {0x4b, "125"},
                {0x4d, "160"},
                {0x50, "200"},
                {0x53, "250"},
                {0x55, "320"},
                {0x58, "400"},
                {0x5b, "500"},
                {0x5d, "640"},
                {0x60, "800"},
                {0x63, "1000"},
                {0x65, "1250"},
                {0x68, "1600"},
                {0x6b, "2000"},
                {0x6d, "2500"},
                {0x70, "3200"},
                {0x73, "4000"},
                {0x75, "5000"},
                {0x78, "6400"},
                {0x7b, "8000"},
                {0x7d, "10000"},
                {0x80, "12800"},
                {0x83, "16000"},
                {0x85, "20000"},
                {0x88, "25600"},
                {0x8b, "32000"},
                {0x8d, "40000"},
                {0x90, "51200"},
                {0x93, "64000"},
                {0x95, "80000"},
                {0x98, "102400"},
                {0xa0, "204800"},
                {0xA8, "409600"},
                {0xB0, "819200"},
                {0xffffffff, "unknown"}
            };

            // Creates one instance per code, so repeated lookups return the same object.
            AllValues = internalAllValues.ToDictionary(kv => kv.Key, kv => new CanonIsoCameraPropertyValue(kv.Key, kv.Value));
        }

        public CanonIsoCameraPropertyValue(uint value, string valueName) : base(value, valueName)
        {
        }

        public static CanonIsoCameraPropertyValue GetCameraPropertyValue(uint cameraValueInt)
        {
            // An absent code, such as 0x29, throws KeyNotFoundException. Looking up 0x48 returns
            // the instance named "100".
            return AllValues[cameraValueInt];
        }
    }
}
