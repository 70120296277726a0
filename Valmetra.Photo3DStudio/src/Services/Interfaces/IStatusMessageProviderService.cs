/*
 * Contract for a status message: UpdateMessage takes the text and MessageUpdated hands a string to
 * listeners.
 */
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IStatusMessageProviderService
    {
        event TypedEventHandler<IStatusMessageProviderService, string> MessageUpdated;

        void UpdateMessage(string logEvent);
    }
}
