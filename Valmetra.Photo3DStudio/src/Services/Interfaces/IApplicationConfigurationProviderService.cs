/*
 * Contract for the application configuration: load it from storage, read it through Configuration,
 * save changes, and an event for a saved configuration.
 */
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Configuration.Models;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IApplicationConfigurationProviderService
    {
        event TypedEventHandler<IApplicationConfigurationProviderService> ConfigurationSaved;

        ConfigurationModel Configuration { get; }

        void LoadSettingsFromStorage();

        void SaveChanges();
    }
}
