/*
 * Base for the legacy Canon components, holding the one Camera each subclass reads and writes
 * through the protected property.
 */
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon
{
    internal abstract class CanonLegacyCameraApiComponentBase : ICameraApiComponent
    {
        protected CanonLegacyCameraApiComponentBase(Camera camera)
        {
            Camera = camera;
        }

        protected Camera Camera { get; }
    }
}
