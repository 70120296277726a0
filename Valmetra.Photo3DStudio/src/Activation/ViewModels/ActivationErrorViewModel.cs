/*
 * Backs the window shown when converting the installed license to the new format fails. It offers
 * three commands: retry loading the license, reset, or exit the application. Retry and reset both
 * end the dialog, but with different close results: false after a successful reload and true for a
 * reset, so the opener can tell them apart. RequestInProgress gates all three commands.
 */
namespace Valmetra.Photo3DStudio.Activation.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Catel.Data;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Services;
    using Valmetra.Photo3DStudio.Localization.ViewModels;
    using Valmetra.Photo3DStudio.Services.Interfaces;
    using Serilog;

    public class ActivationErrorViewModel : LocalizedViewModelBase
    {
        private readonly ISoftwareActivationService _softwareActivationService;

        public ActivationErrorViewModel(
            ILanguageService languageService,
            IApplicationConfigurationProviderService configurationProvider,
            ISoftwareActivationService softwareActivationService,
            IMessageService messageService,
            INavigationService navigationService)
            : base(languageService)
        {
            _softwareActivationService = softwareActivationService;

            this.RequestInProgress = false;

            // All three commands share the !RequestInProgress condition, so none can start while a
            // retry is still waiting on the license service.
            this.Retry = new TaskCommand(this.OnRetryExecute, () => !RequestInProgress);

            this.Reset = new TaskCommand(this.OnResetExecute, () => !RequestInProgress);

            this.Exit = new Command(() => { navigationService.CloseApplication(); }, () => !RequestInProgress);

        }

        public override string Title => LanguageService.GetString("Activation error");

        public TaskCommand Retry { get; }

        public TaskCommand Reset { get; }

        public Command Exit { get; }

        public string LocalizedError => LanguageService.GetString(
            "Error occured while trying to convert license to new format");

        /// <summary>
        /// Catel-registered property, so changes raise change notifications. It is true only while
        /// OnRetryExecute is awaiting the reload.
        /// </summary>
        public bool RequestInProgress
        {
            get => this.GetValue<bool>(RequestInProgressProperty);
            set => this.SetValue(RequestInProgressProperty, value);
        }

        private async Task OnRetryExecute()
        {
            Log.Information("Retrying license conversion");
            this.RequestInProgress = true;
            var status = await _softwareActivationService.LoadInstalledLicenseAsync();
            // Any status other than ConversionFailed counts as success and closes the dialog with
            // result false. On a repeated failure the window stays open for another attempt.
            if(status != LicenseStatus.ConversionFailed)
                await this.CloseViewModelAsync(false);

            // Cleared so the commands become available again after a failed retry.
            this.RequestInProgress = false;
        }

        private async Task OnResetExecute()
        {
            Log.Information("Resetting license");
            // Closes with result true, with no call to the activation service.
            await this.CloseViewModelAsync(true);
        }

        /// <summary>
        /// Register the RequestInProgress property so it is known in the class.
        /// </summary>
        public static readonly PropertyData RequestInProgressProperty = RegisterProperty(nameof(RequestInProgress), typeof(bool));
    }
}
