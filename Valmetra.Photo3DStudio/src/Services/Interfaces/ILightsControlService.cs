/*
 * Contract to post a brightness for one channel number or for all channels.
 */
using OneOf;
using OneOf.Types;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface ILightsControlService
    {
        void PostBrightnessUpdate(OneOf<int, All> channel, double brightness);
    }
}
