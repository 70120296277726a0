/*
 * Wraps a LocalizedEnumField for display. Value is mapped straight through to the model's Value.
 * LocalizedName is looked up from the language service using the model's key. Initialization fills
 * the name once, then subscribes to LanguageUpdated so the name refreshes on each language change,
 * and closing removes that subscription.
 */
using Catel.Data;
using Catel.MVVM;
using Catel.Services;

using Valmetra.Photo3DStudio.Localization.Models;

using System;
using System.Threading.Tasks;

using ViewModelBase = Catel.MVVM.ViewModelBase;

namespace Valmetra.Photo3DStudio.Localization.ViewModels
{
    public class LocalizedEnumFieldViewModel : ViewModelBase
    {

        private readonly ILanguageService _languageService;

        public LocalizedEnumFieldViewModel(LocalizedEnumField model, ILanguageService languageService)
        {
            _languageService = languageService;
            this.Model = model;
        }

        [Model(SupportIEditableObject = false)]
        public LocalizedEnumField Model { get; private set; }

        [ViewModelToModel("Model", "Value")]
        public System.Enum Value { get; set; }

		public string LocalizedName { get; private set; }


		protected override async Task InitializeAsync()
		{
            await base.InitializeAsync().ConfigureAwait(false);
            // Called directly with null arguments so the name is set before any language change
            // arrives; the handler ignores both arguments.
            OnLanguageUpdated(null, null);
            _languageService.LanguageUpdated += OnLanguageUpdated;
        }
		protected override async Task CloseAsync()
		{
			_languageService.LanguageUpdated -= OnLanguageUpdated;

			await base.CloseAsync().ConfigureAwait(false);
		}

		private void OnLanguageUpdated(object sender, EventArgs e)
		{
			LocalizedName = _languageService.GetString(Model.LocalizationKey);
		}

	}
}
