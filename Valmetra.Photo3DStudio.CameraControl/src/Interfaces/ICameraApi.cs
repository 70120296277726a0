/*
 * Identifies a camera device by display name and identifier, on top of the component-based device
 * API.
 */
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public interface ICameraApi : IComponentBasedDeviceApi
    {
        string CameraName { get; }
        string CameraIdentifier { get; }
    }
}
