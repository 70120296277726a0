/*
 * Base for view models whose Title depends on the current language. Each LanguageUpdated event
 * raises PropertyChanged for Title, and derived classes can override the handler to refresh more.
 * Subscription begins in the constructor and ends on close.
 */
using System;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;

namespace Valmetra.Photo3DStudio.Localization.ViewModels
{ 
	public abstract class LocalizedViewModelBase : ViewModelBase
    {
		protected readonly ILanguageService LanguageService;

		protected LocalizedViewModelBase(ILanguageService languageService)
        {
			LanguageService = languageService;
            LanguageService.LanguageUpdated += LanguageServiceOnLanguageUpdated;
		}

		protected virtual void LanguageServiceOnLanguageUpdated(object sender, EventArgs e)
		{
			RaisePropertyChanged(nameof(Title));
        }
		protected override async Task InitializeAsync()
		{
            await base.InitializeAsync();
            // Removing before adding keeps exactly one subscription, so the handler runs once per
            // event even though the constructor already subscribed.
            LanguageService.LanguageUpdated -= LanguageServiceOnLanguageUpdated;
            LanguageService.LanguageUpdated += LanguageServiceOnLanguageUpdated;
		}

		protected override async Task CloseAsync()
		{
			LanguageService.LanguageUpdated -= LanguageServiceOnLanguageUpdated;
			await base.CloseAsync();
		}
	}
}
