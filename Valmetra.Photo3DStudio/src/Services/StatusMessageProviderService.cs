/*
 * Passes status text straight to subscribers of MessageUpdated. It stores nothing, so a message
 * sent while no one is subscribed is lost.
 */
namespace Valmetra.Photo3DStudio.Services
{
    using Interfaces;
    using Valmetra.Photo3DStudio.Common;

    internal class StatusMessageProviderService : IStatusMessageProviderService
    {
        public event TypedEventHandler<IStatusMessageProviderService, string> MessageUpdated;

        public void UpdateMessage(string logEvent)
        {
            MessageUpdated?.Invoke(this, logEvent);
        }
    }
}
