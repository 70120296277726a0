/*
 * Base for the Nikon components, holding the NikonDevice that each one reads and controls through
 * its Camera property.
 */
using Nikon;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon
{
    public class NikonCameraApiComponentBase : ICameraApiComponent
    {
        public NikonCameraApiComponentBase(NikonDevice camera)
        {
            Camera = camera;
        }

        public NikonDevice Camera { get; }
    }
}
