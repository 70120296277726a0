/*
 * Extension methods on the legacy SDK Camera that move blocking setting reads and writes onto the
 * thread pool with Task.Run, so callers can await them. They also build a small object of
 * identifying fields for log output.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon
{
    public static class CanonLegacyCameraExtensions
    {
        public static object GetLogInfoObject(this Camera camera)
        {
            // Anonymous object carrying the device name, ID, port name and record-availability
            // flag, for use as a structured log property.
            return new {camera.DeviceName, camera.ID, camera.PortName, camera.IsRecordAvailable};
        }

        public static Task SetSettingAsync(this Camera camera, PropertyID propId, object value, int inParam = 0)
        {
            // Any exception from SetSetting is captured in the returned task and surfaces when it
            // is awaited, not when this method is called.
            return Task.Run(() => camera.SetSetting(propId, value, inParam));
        }

        public static Task<int> GetInt32SettingAsync(this Camera camera, PropertyID propId, int inParam = 0)
        {
            return Task.Run(() => camera.GetInt32Setting(propId, inParam));
        }
        
        /// <summary>
        /// Returns the list the SDK reports for the property, fetched on a pool thread.
        /// </summary>
        public static Task<CameraValue[]> GetSettingsListAsync(this Camera camera, PropertyID propertyId)
        {
            return Task.Run(() =>
            {
                return camera.GetSettingsList(propertyId);
            });
        }
    }
}
