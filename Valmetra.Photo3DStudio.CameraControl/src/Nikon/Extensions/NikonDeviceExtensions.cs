/*
 * Wraps the blocking NikonDevice GetEnum and SetEnum calls in Task.Run so callers can await
 * capability reads and writes without blocking the calling thread.
 */
using System.Threading.Tasks;
using Nikon;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon.Extensions
{
    public static class NikonDeviceExtensions
    {
        public static Task<NikonEnum> GetEnumAsync(this NikonDevice device, eNkMAIDCapability cap)
        {
            return Task.Run(() => device.GetEnum(cap));
        }

        public static Task SetEnumAsync(this NikonDevice device, eNkMAIDCapability cap, NikonEnum value)
        {
            return Task.Run(() => device.SetEnum(cap, value));
        }
    }
}
