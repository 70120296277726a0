/*
 * Shows license details. The constructor fills the machine id, plan name and expiry text
 * synchronously from the active license. Email starts as a placeholder message and is replaced
 * once a background request for user info returns, or by a failure message if it throws.
 * Initialization starts that request but does not wait for it.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Catel.Data;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Activation.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using SerilogTimings;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    internal class LicenseViewModel : Catel.MVVM.ViewModelBase
    {
        private readonly ISoftwareActivationService _softwareActivationService;
        private readonly ILanguageServiceExtended _languageService;

        public LicenseViewModel(ILanguageServiceExtended languageService,
            ISoftwareActivationService softwareActivationService,
            IApplicationConfigurationProviderService configuration)
        {
            _languageService = languageService;
            _softwareActivationService = softwareActivationService;

            // The license is read directly, so one must be active when this view model is created.
            var license = _softwareActivationService.ActiveLicense;
            
            Email = _languageService.GetString("Performing server request");
            // The id's UTF-8 bytes are Base64-encoded, so "ab" is shown as "YWI=".
            MachineId = Convert.ToBase64String(Encoding.UTF8.GetBytes(_softwareActivationService.GetMachineId()));
            LimitsPlanName = license.LimitsPlanName;

            // An exact, case-sensitive match. Any other plan name takes the date-based branch.
            if (LimitsPlanName == "Free")
            {
                ExpirationDate = _languageService.GetString("Unlimited");
                ExpirationDaysLeft = _languageService.GetString("Unlimited");
            }
            else
            {
                var culture = configuration.Configuration.Application.PreferredCulture;
                // Date keeps only the calendar date of the UTC expiry, formatted by the preferred
                // culture's conventions.
                ExpirationDate = license.ExpirationDateTimeUtc.Date.ToString(culture.DateTimeFormat);
                ExpirationDaysLeft = _languageService.CurrentCatalog.GetString(
                    "{0} days", license.ExpirationDateTimeUtc.Subtract(DateTimeOffset.UtcNow).Days);
            }
        }

        public string MachineId { get; }

        public string Email
        {
            get => GetValue<string>(EmailProperty);
            private set => SetValue(EmailProperty, value);
        }

        public string LimitsPlanName { get; }
        public string ExpirationDate { get; }
        public string ExpirationDaysLeft { get; }

        protected override async Task InitializeAsync()
        {
            // Because of ConfigureAwait(false), the rest of this method may run off the UI thread.
            await base.InitializeAsync().ConfigureAwait(false);
            
            // Forget lets InitializeAsync return at once. Email is then set from a thread-pool
            // thread, and its change notification updates the view.
            Task.Run(async () =>
            {
                // SerilogTimings records the elapsed time. Complete marks success, SetException
                // records the failure, and the timing is written when the using block disposes it.
                using (var operation = Operation.Begin("Getting user info from service"))
                {
                    var activationServiceClient = new ActivationServiceClient(new Uri("https://activation.vendor.example"));
                    try
                    {
                        // When there is no active license, a null token is passed to the service
                        // call.
                        var result = await activationServiceClient.GetUserInfo(_softwareActivationService.ActiveLicense
                            ?.TokenString).ConfigureAwait(false);
                        Email = result.Email;
                        operation.Complete();
                    }
                    catch (HttpRequestException ex)
                    {
                        // HTTP or network failures and any other exception both fall back to the
                        // same localized text.
                        Email = _languageService.GetString("Unable to get email");
                        operation.SetException(ex);
                    }
                    catch (Exception ex)
                    {
                        Email = _languageService.GetString("Unable to get email");
                        operation.SetException(ex);
                    }
                }
            }).Forget();
        }

        /// <summary>Register the Email property so it is known in the class.</summary>
        public static readonly PropertyData EmailProperty = RegisterProperty(nameof(Email), typeof(string));
    }
}
