/*
 * Holds one ConfigurationModel that is filled from the Catel IConfigurationService when the
 * service is built and can be reloaded later. SaveChanges writes the model back and then raises
 * ConfigurationSaved.
 */
using Catel.Configuration;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Configuration.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Services
{
    public class ApplicationConfigurationProviderService : IApplicationConfigurationProviderService
    {
        private readonly IConfigurationService _configurationService;
        public ApplicationConfigurationProviderService(IConfigurationService configurationService)
        {
            _configurationService = configurationService;
            Configuration = new ConfigurationModel();

            LoadSettingsFromStorage();
        }

        public ConfigurationModel Configuration { get; }
        public event TypedEventHandler<IApplicationConfigurationProviderService> ConfigurationSaved;

        public void LoadSettingsFromStorage()
        {
            Configuration.LoadFromStorage(_configurationService);
        }

        public void SaveChanges()
        {
            Configuration.SaveToStorage(_configurationService);

            // Raised only after SaveToStorage returns, so a save that throws skips the event; with
            // no subscribers nothing is invoked.
            ConfigurationSaved?.Invoke(this);
        }
    }
}
