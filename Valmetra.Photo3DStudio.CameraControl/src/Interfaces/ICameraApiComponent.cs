using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    /// <summary>
    /// A part of a camera API (photo shooting, settings, live view, video) that the API hands out
    /// through GetComponent.
    /// </summary>
    public interface ICameraApiComponent : IDeviceApiComponent
    {
    }
}
