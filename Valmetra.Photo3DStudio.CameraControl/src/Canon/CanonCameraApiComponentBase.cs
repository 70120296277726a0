/*
 * Base for the Canon components, storing the low-level camera each provider receives so subclasses
 * reach it through Camera.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    using Interfaces;
    using Valmetra.Photo3DStudio.Common.Interfaces;

    internal abstract class CanonCameraApiComponentBase : ICameraApiComponent
    {
        protected CanonCameraApiComponentBase(EDSDK.Wrapper.CanonCameraLowLevelApi camera)
        {
            Camera = camera;
        }

        protected EDSDK.Wrapper.CanonCameraLowLevelApi Camera { get; }
    }
}
