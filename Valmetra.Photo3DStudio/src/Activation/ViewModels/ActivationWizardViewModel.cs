/*
 * Runs the product activation dialog, which has two flows that the IsActivatingByCloudAccount flag
 * switches between. In the registration flow, VerifyEmail sends email, name and machine ID to the
 * activation server, and Register then redeems the code that the user received. In the account
 * flow, Activate sends email, password and machine ID. Both license-issuing paths take a token
 * from the JSON reply and pass it to the software activation service to validate, save and load,
 * then close the view with a true result. Each step reports progress through its own pair of
 * localized status text and brush properties: orange while busy, red on failure, green when the
 * email is sent.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Microsoft.IdentityModel.Tokens;
using Valmetra.Photo3DStudio.Activation.Common;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Serilog;

namespace Valmetra.Photo3DStudio.Activation.ViewModels
{
    public class ActivationWizardViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// The three status brushes are shared by every instance and assigned by reference. Red
        /// marks a failure, orange a request in flight, and green appears only after a verification
        /// email is sent, because the two token paths close the view on success instead.
        /// </summary>
        private static readonly SolidColorBrush NotOkBrush = new(Colors.Red);
        private static readonly SolidColorBrush BusyBrush = Brushes.Orange;
        private static readonly SolidColorBrush OkBrush = Brushes.Green;
        
        /// <summary>
        /// Catel-registered properties keep their values in the view model's property bag, so each
        /// SetValue raises change notification and triggers validation, which is what refreshes
        /// HasErrors for the command guards.
        /// </summary>
        public static readonly PropertyData EmailProperty = RegisterProperty(nameof(Email), typeof(string));
        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string));
        public static readonly PropertyData PasswordProperty = RegisterProperty(nameof(Password), typeof(string));
        
        /// <summary>
        /// Whenever the user edits the code, the change callback runs
        /// OnEmailVerificationCodeChanged to clear the old verification status text.
        /// </summary>
        public static readonly PropertyData EmailVerificationCodeProperty = RegisterProperty(nameof(EmailVerificationCode), typeof(string), null, (sender, _) => ((ActivationWizardViewModel)sender).OnEmailVerificationCodeChanged());
        
        public static readonly PropertyData LocalizedRegistrationStatusProperty = RegisterProperty(nameof(LocalizedRegistrationStatus), typeof(string));
        public static readonly PropertyData LocalizedVerificationCodeStatusProperty = RegisterProperty(nameof(LocalizedVerificationCodeStatus), typeof(string));
        public static readonly PropertyData LocalizedActivationStatusProperty = RegisterProperty(nameof(LocalizedActivationStatus), typeof(string));

        public static readonly PropertyData RegistrationStatusBrushProperty = RegisterProperty(nameof(RegistrationStatusBrush), typeof(SolidColorBrush));
        public static readonly PropertyData VerificationCodeStatusBrushProperty = RegisterProperty(nameof(VerificationCodeStatusBrush), typeof(SolidColorBrush));
        public static readonly PropertyData ActivationStatusBrushProperty = RegisterProperty(nameof(ActivationStatusBrush), typeof(SolidColorBrush));
        
        /// <summary>
        /// Chooses which flow is validated in ValidateFields and which control group the two
        /// visibility properties show.
        /// </summary>
        public static readonly PropertyData IsActivatingByCloudAccountProperty = RegisterProperty(nameof(IsActivatingByCloudAccount), typeof(bool));
        
        private readonly ISoftwareActivationService _softwareActivationService;
        private readonly IApplicationConfigurationProviderService _configurationProvider;
        private readonly IActivationServiceClient _activationServiceClient;
        
        public ActivationWizardViewModel(ILanguageService languageService, IApplicationConfigurationProviderService configurationProvider, 
            ISoftwareActivationService softwareActivationService) : base(languageService)
        {
            _configurationProvider = configurationProvider;
            _softwareActivationService = softwareActivationService;
            // The client is built here with a fixed service base address rather than being
            // injected, so every request from this view model goes to that one host.
            _activationServiceClient = new ActivationServiceClient(new Uri("https://activation.vendor.example"));
            // With these three flags, Catel validation runs from initialization instead of waiting
            // for the first save. Field errors, and therefore the disabled commands, are present
            // as soon as the dialog opens.
            ValidateUsingDataAnnotations = true;
            DeferValidationUntilFirstSaveCall = false;
            ValidateModelsOnInitialization = true;

            // The dialog starts in the registration flow, so Name rather than Password is
            // validated at first.
            IsActivatingByCloudAccount = false;
            
            // VerifyEmail and Activate stay disabled while validation errors exist. Register has
            // an always-true guard, so the format check inside OnRedeemVerificationCodeExecute is
            // its only gate.
            VerifyEmail = new TaskCommand(OnVerifyEmailExecute, VerifyEmailCanExecute);
            Register = new TaskCommand(OnRedeemVerificationCodeExecute, () => true);
            Activate = new TaskCommand(OnActivateExecute, ActivateCanExecute);
        }

        public override string Title
        {
            get => LanguageService.GetString("Activation");
        }

        public string Email
        {
            get => GetValue<string>(EmailProperty);
            set => SetValue(EmailProperty, value);
        }
        
        public string Name
        {
            get => GetValue<string>(NameProperty);
            set => SetValue(NameProperty, value);
        }
        
        public string Password
        {
            get => GetValue<string>(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public string EmailVerificationCode
        {
            get => GetValue<string>(EmailVerificationCodeProperty);
            set => SetValue(EmailVerificationCodeProperty, value);
        }

        public TaskCommand VerifyEmail { get; }
        
        public TaskCommand Register { get; }
        
        public TaskCommand Activate { get; }
        
        /// <summary>
        /// The two properties pass opposite conditions to the same helper, so one control group
        /// hides when the other shows. OnPropertyChanged raises both when the flag flips, because
        /// computed properties raise no notification on their own.
        /// </summary>
        public Visibility ActivationControlsVisibility => VisibilityHelper.GetVisibility(IsActivatingByCloudAccount, Visibility.Collapsed, Visibility.Visible);
        
        public Visibility RegistrationControlsVisibility => VisibilityHelper.GetVisibility(!IsActivatingByCloudAccount, Visibility.Collapsed, Visibility.Visible);
        
        /// <summary>
        /// The caption is looked up on each read and never raises a change notification, so a
        /// language switch only shows after the binding reads it again.
        /// </summary>
        public string LocalizedCaption
        {
            get
            {
                return LanguageService.GetString("Click \"Verify Email\" in order to receive activation code on your email.");
            }
        }

        public string LocalizedRegistrationStatus
        {
            get => GetValue<string>(LocalizedRegistrationStatusProperty);
            set => SetValue(LocalizedRegistrationStatusProperty, value);
        }

        public string LocalizedVerificationCodeStatus
        {
            get => GetValue<string>(LocalizedVerificationCodeStatusProperty);
            set => SetValue(LocalizedVerificationCodeStatusProperty, value);
        }

        public string LocalizedActivationStatus
        {
            get => GetValue<string>(LocalizedActivationStatusProperty);
            set => SetValue(LocalizedActivationStatusProperty, value);
        }

        public SolidColorBrush RegistrationStatusBrush
        {
            get => GetValue<SolidColorBrush>(RegistrationStatusBrushProperty);
            set => SetValue(RegistrationStatusBrushProperty, value);
        }

        public SolidColorBrush VerificationCodeStatusBrush
        {
            get => GetValue<SolidColorBrush>(VerificationCodeStatusBrushProperty);
            set => SetValue(VerificationCodeStatusBrushProperty, value);
        }

        public SolidColorBrush ActivationStatusBrush
        {
            get => GetValue<SolidColorBrush>(ActivationStatusBrushProperty);
            set => SetValue(ActivationStatusBrushProperty, value);
        }

        public bool IsActivatingByCloudAccount
        {
            get => GetValue<bool>(IsActivatingByCloudAccountProperty);
            set => SetValue(IsActivatingByCloudAccountProperty, value);
        }
        
        /// <summary>
        /// Catel calls this to collect field errors; any error added here makes HasErrors true and
        /// disables VerifyEmail and Activate. Email is always checked, then only Password (account
        /// flow) or only Name (registration flow).
        /// </summary>
        protected override void ValidateFields(System.Collections.Generic.List<IFieldValidationResult> validationResults)
        {
            if (string.IsNullOrWhiteSpace(Email) || Email.Length < 5)
            {
                validationResults.Add(FieldValidationResult.CreateError(nameof(Email), LanguageService.GetString("Email field is required")));
            }

            // Only the active flow's second field is checked, so a short Name does not block the
            // account flow and a short Password does not block registration.
            if (IsActivatingByCloudAccount)
            {
                if (string.IsNullOrWhiteSpace(Password) || Password.Length < 8)
                {
                    validationResults.Add(FieldValidationResult.CreateError(nameof(Password), LanguageService.GetString("Password length is less than 8 characters")));
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Name) || Name.Length < 3)
                {
                    validationResults.Add(FieldValidationResult.CreateError(nameof(Name), LanguageService.GetString("Name length is less than 3 characters")));
                }
            }
        }
        
        /// <summary>
        /// Requests a verification email. It stops early if there is no machine ID, shows the busy
        /// state while the post is awaited, and then maps the server's reply onto the registration
        /// status text and brush.
        /// </summary>
        private async Task OnVerifyEmailExecute()
        {
            var machineId = _softwareActivationService.GetMachineId();
            if (string.IsNullOrWhiteSpace(machineId))
            {
                SetRedFlagOfRegistrationStatus(LanguageService.GetString("Unable to get machine ID, please contact support."));
                return;
            }
            
            var registrationRequest = new PhotoStudioRegistrationRequest
            {
                Email = Email,
                UserName = Name,
                MachineId = machineId,
                UserLanguage = _configurationProvider.Configuration.Application.PreferredCulture.TwoLetterISOLanguageName
            };

            // The busy state is set before the await, so the user sees progress while the request
            // is in flight.
            RegistrationStatusBrush = BusyBrush;
            LocalizedRegistrationStatus = LanguageService.GetString("Sending verification email");
            
            var result = await _activationServiceClient.PostRegistrationInfo(registrationRequest);
            // An empty or whitespace reply from the client counts as a failed request and gets the
            // generic registration error.
            if (string.IsNullOrWhiteSpace(result))
            {
                SetRedFlagOfRegistrationStatus();
                return;
            }

            try
            {
                // Here the whole reply is parsed as a bare RegistrationStatus value, not as an
                // object. A status that matches no case below changes nothing, so the orange
                // "Sending verification email" state stays on screen.
                var responseContent = JsonSerializer.Deserialize<RegistrationStatus>(result);
                switch (responseContent)
                {
                    case RegistrationStatus.EmailAlreadySent:
                        LocalizedRegistrationStatus = LanguageService.GetString("Verification email already sent, please check your email inbox");
                        break;
                    // These error statuses get red with a specific message.
                    case RegistrationStatus.ErrorAlreadyUsed:
                        SetRedFlagOfRegistrationStatus(LanguageService.GetString("Email already in use"));
                        break;
                    case RegistrationStatus.ErrorParsingEmail:
                        SetRedFlagOfRegistrationStatus(LanguageService.GetString("Email has wrong format"));
                        break;
                    // Registered is shown with the generic "Error sending verification email"
                    // message in red.
                    case RegistrationStatus.Registered:
                        SetRedFlagOfRegistrationStatus();
                        break;
                    // EmailAlreadySent, just above, changes only the text and keeps the busy
                    // brush. EmailSent is the only case that turns the status green.
                    case RegistrationStatus.EmailSent:
                        RegistrationStatusBrush = OkBrush;

                        LocalizedRegistrationStatus = LanguageService.GetString("Verification email sent");
                        break;
                }
            }
            catch (Exception ex)
            {
                // When parsing fails, the raw reply is logged, the status turns red, and the view
                // is closed with a null result, unlike the token paths, which close with true.
                Log.Error(ex, "Unable to deserialize server response {Content}", result);

                SetRedFlagOfRegistrationStatus();

                await CloseViewModelAsync(null);
            }
        }

        /// <summary>
        /// VerifyEmail is enabled only while validation reports no errors.
        /// </summary>
        private bool VerifyEmailCanExecute()
        {
            return !HasErrors;
        }

        private async Task OnRedeemVerificationCodeExecute()
        {
            // The trimmed code must be exactly as long as a Guid in its default hyphenated form,
            // 36 characters. "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx" with surrounding spaces passes
            // after Trim. The 32-character form without hyphens fails without contacting the
            // server.
            if (string.IsNullOrWhiteSpace(EmailVerificationCodeNormalized) || EmailVerificationCodeNormalized.Length != Guid.Empty.ToString().Length)
            {
                SetRedFlagOfVerificationCodeStatus(LanguageService.GetString("Verification code has wrong format"));
                return;
            }

            VerificationCodeStatusBrush = BusyBrush;
            LocalizedVerificationCodeStatus = LanguageService.GetString("Verifying provided code");
            
            var verificationCodeRequest = new VerificationCodeRequest
            { 
                Code = EmailVerificationCodeNormalized,
                UserLanguage = _configurationProvider.Configuration.Application.PreferredCulture.TwoLetterISOLanguageName
            };
            
            var responseContent = await _activationServiceClient.PostVerifyCode(verificationCodeRequest);
            if (string.IsNullOrWhiteSpace(responseContent))
            {
                SetRedFlagOfVerificationCodeStatus();
                return;
            }

            try
            {
                // Unlike the registration reply, this one is an object with camelCase property
                // names carrying Status and Token, so the naming policy is what maps them onto the
                // Pascal-case properties.
                var response = JsonSerializer.Deserialize<PhotoStudioRegistrationResponse>(responseContent, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                });

                // These two statuses are the only replies that stop before the token is used. Any
                // other status goes on to token validation.
                if (response.Status == RegistrationStatus.ErrorInvalidCode)
                {
                    SetRedFlagOfVerificationCodeStatus(LanguageService.GetString("Invalid verification code"));
                    return;
                }
                if (response.Status == RegistrationStatus.ErrorMachineAlreadyBound)
                {
                    SetRedFlagOfVerificationCodeStatus(LanguageService.GetString("Photo3D Studio 2 already activated on this machine by another user"));
                    return;
                }

                // The order matters: the token is validated before it is persisted, saved before
                // the installed license is reloaded, and the exit check runs only after that load.
                // A throw at any step skips the rest and is caught below.
                _softwareActivationService.ValidateToken(response.Token);
                await _softwareActivationService.SaveLicenseAsync(response.Token);
                await _softwareActivationService.LoadInstalledLicenseAsync();
                _softwareActivationService.ExitApplicationIfNoLicenseLoaded();
            }
            catch (SecurityTokenException ex)
            {
                // Token errors and parse errors are logged separately, both with the full reply,
                // and both show the generic verification error while leaving the dialog open.
                Log.Error(ex, "Security token exception during verification of token {Token}", responseContent);

                SetRedFlagOfVerificationCodeStatus();

                return;
            }
            catch (Exception ex)
            {
                // A literal JSON null reply deserializes to null, and reading Status then throws a
                // NullReferenceException, which also lands in this catch.
                Log.Error(ex, "Unable to deserialize server response {Content}", responseContent);

                SetRedFlagOfVerificationCodeStatus();

                return;
            }
            
            // This is reached only when the token steps finished without throwing; the dialog
            // closes with a true result.
            await CloseViewModelAsync(true);
        }

        /// <summary>
        /// Activates with email and password, following the same reply handling and token sequence
        /// as code redemption, but reporting through the activation status pair.
        /// </summary>
        private async Task OnActivateExecute()
        {
            var machineId = _softwareActivationService.GetMachineId();
            if (string.IsNullOrWhiteSpace(machineId))
            {
                // When no machine ID is available, the failure is shown in the activation status,
                // and the service is then asked to exit the application if no license is loaded.
                OnActivationFailed(LanguageService.GetString("Unable to get machine ID, please contact support."));

                _softwareActivationService.ExitApplicationIfNoLicenseLoaded();
            }

            var request = new PhotoStudioActivationRequest
            {
                Email = Email,
                Password = Password,
                MachineId = machineId,
                UserLanguage = _configurationProvider.Configuration.Application.PreferredCulture.TwoLetterISOLanguageName
            };

            // The busy state is set before the awaited post, as in the other two flows.
            ActivationStatusBrush = BusyBrush;
            LocalizedActivationStatus = LanguageService.GetString("Activating product");
            
            var responseContent = await _activationServiceClient.PostActivationInfo(request);
            if (string.IsNullOrWhiteSpace(responseContent))
            {
                OnActivationFailed();
                return;
            }

            try
            {
                var response = JsonSerializer.Deserialize<PhotoStudioRegistrationResponse>(responseContent, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                });
                // ErrorUserNotFound is reported as invalid credentials, and
                // ErrorMachineAlreadyBound as already activated. Both leave the dialog open.
                if (response.Status == RegistrationStatus.ErrorUserNotFound)
                {
                    OnActivationFailed(LanguageService.GetString("Invalid email/password"));
                    return;
                }
                if (response.Status == RegistrationStatus.ErrorMachineAlreadyBound)
                {
                    OnActivationFailed(LanguageService.GetString("Photo3D Studio already activated on this machine"));
                    return;
                }

                // Same validate, save, load and exit-check sequence as in code redemption; any
                // exception skips the close below.
                _softwareActivationService.ValidateToken(response.Token);
                await _softwareActivationService.SaveLicenseAsync(response.Token);
                await _softwareActivationService.LoadInstalledLicenseAsync();
                _softwareActivationService.ExitApplicationIfNoLicenseLoaded();
            }
            catch (SecurityTokenException ex)
            {
                Log.Error(ex, "Security token exception during verification of token {Token}", responseContent);

                OnActivationFailed();
                
                return;
            }
            catch (Exception ex)
            {
                
                Log.Error(ex, "Unable to deserialize server response {Content}", responseContent);

                OnActivationFailed();
                
                return;
            }

            await CloseViewModelAsync(true);
        }

        /// <summary>
        /// Activate uses the same rule as VerifyEmail: enabled only while no validation errors
        /// exist.
        /// </summary>
        private bool ActivateCanExecute()
        {
            return !HasErrors;
        }

        /// <summary>
        /// Only the text is cleared; the brush keeps its last color until the next attempt sets it.
        /// </summary>
        private void OnEmailVerificationCodeChanged()
        {
            LocalizedVerificationCodeStatus = string.Empty;
        }

        /// <summary>
        /// Forwards changes of stored properties to the computed properties that depend on them.
        /// The base call comes first, so Catel's own handling runs before these extra
        /// notifications.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName.Equals(nameof(EmailVerificationCode)))
            {
                RaisePropertyChanged(nameof(EmailVerificationCodeNormalized));
            }
            
            if (e.PropertyName.Equals(nameof(IsActivatingByCloudAccount)))
            {
                RaisePropertyChanged(nameof(ActivationControlsVisibility));
            }
            
            if (e.PropertyName.Equals(nameof(IsActivatingByCloudAccount)))
            {
                RaisePropertyChanged(nameof(RegistrationControlsVisibility));
            }
        }

        /// <summary>
        /// Returns null when no code has been entered, which the IsNullOrWhiteSpace check in
        /// OnRedeemVerificationCodeExecute handles.
        /// </summary>
        private string EmailVerificationCodeNormalized => EmailVerificationCode?.Trim();

        /// <summary>
        /// Marks the registration status red. A null message is replaced with the generic localized
        /// error, so callers can pass nothing for unexpected failures.
        /// </summary>
        private void SetRedFlagOfRegistrationStatus(string message = null)
        {
            message ??= LanguageService.GetString("Error sending verification email");

            RegistrationStatusBrush = NotOkBrush;

            LocalizedRegistrationStatus = message;
        }

        /// <summary>
        /// Same pattern as SetRedFlagOfRegistrationStatus, applied to the verification code status
        /// pair.
        /// </summary>
        private void SetRedFlagOfVerificationCodeStatus(string message = null)
        {
            message ??= LanguageService.GetString("Error verifying provided code");

            VerificationCodeStatusBrush = NotOkBrush;

            LocalizedVerificationCodeStatus = message;
        }

        /// <summary>
        /// Same pattern, applied to the activation status pair, with "Unable to activate product"
        /// as the fallback text.
        /// </summary>
        private void OnActivationFailed(string message = null)
        {
            message ??= LanguageService.GetString("Unable to activate product");

            ActivationStatusBrush = NotOkBrush;

            LocalizedActivationStatus = message;
        }
    }
}
