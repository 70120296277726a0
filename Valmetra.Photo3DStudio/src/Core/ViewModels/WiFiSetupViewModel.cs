/*
 * View model for a dialog that configures the turntable's ESP8266 Wi-Fi module as either an access
 * point (IsHost) or a station joining an existing network. Its inputs are Catel registered
 * properties. The visibility properties are computed, so OnPropertyChanged raises their
 * notifications when their inputs change. ValidateFields always requires an SSID, and a password
 * only when hosting with encryption. SaveAsync sends AT commands through the turntable's
 * IWiFiSettingsProvider component. Failures are logged and shown, and the base save still runs.
 */
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    public class WiFiSetupViewModel: LocalizedViewModelBase
    {
        private readonly IValmetraDevicesManagerService _devicesManagerService;
        private readonly IMessageService _messageService;
        public WiFiSetupViewModel(
            ILanguageService languageService,
            IValmetraDevicesManagerService devicesManagerService,
            IMessageService messageService) : base(languageService)
        {
            // Initial placeholder values; channel 6 lies inside the Channels list.
            Channel = 6;
            Password = "Password";
            SSID = "NetworkName";

            _devicesManagerService = devicesManagerService;
            _messageService = messageService;
        }

        /// <summary>
        /// Enumerable.Range(1, 11) yields channels 1 through 11 inclusive.
        /// </summary>
        public IReadOnlyCollection<int> Channels { get; } = Enumerable.Range(1, 11).ToArray();

        public override string Title => LanguageService.GetString("Wi-Fi Setup");

        /// <summary>
        /// Gets or sets the is host.
        /// </summary>
        public bool IsHost
        {
            get { return GetValue<bool>(IsHostProperty); }
            set { SetValue(IsHostProperty, value); }
        }

        /// <summary>
        /// Register the IsHost property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsHostProperty = RegisterProperty<WiFiSetupViewModel, bool>(nameof(IsHost));

        /// <summary>
        /// Gets or sets the SSID.
        /// </summary>
        public string SSID
        {
            get { return GetValue<string>(SSIDProperty); }
            set { SetValue(SSIDProperty, value); }
        }

        /// <summary>
        /// Register the SSID property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SSIDProperty = RegisterProperty<WiFiSetupViewModel, string>(nameof(SSID));

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get { return GetValue<string>(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Register the Password property so it is known in the class.
        /// </summary>
        public static readonly PropertyData PasswordProperty = RegisterProperty<WiFiSetupViewModel, string>(nameof(Password));

        /// <summary>
        /// Gets or sets the encryption.
        /// </summary>
        public WiFiHostEncryption Encryption
        {
            get { return GetValue<WiFiHostEncryption>(EncryptionProperty); }
            set { SetValue(EncryptionProperty, value); }
        }

        /// <summary>
        /// Register the Encryption property so it is known in the class.
        /// </summary>
        public static readonly PropertyData EncryptionProperty = RegisterProperty<WiFiSetupViewModel, WiFiHostEncryption>(nameof(Encryption));

        /// <summary>
        /// Gets or sets the channel.
        /// </summary>
        public int Channel
        {
            get { return GetValue<int>(ChannelProperty); }
            set { SetValue(ChannelProperty, value); }
        }

        /// <summary>
        /// Depends on both IsHost and Encryption, which is why OnPropertyChanged re-raises it when
        /// either one changes.
        /// </summary>
        public Visibility PasswordVisibility => (IsHost && Encryption == WiFiHostEncryption.Open).GetNegateVisibility();
        public Visibility HostSettingsVisibility => IsHost.GetVisibility();

        /// <summary>
        /// Register the Channel property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ChannelProperty = RegisterProperty<WiFiSetupViewModel, int>(nameof(Channel));

        /// <inheritdoc />
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            // These computed properties are not registered with Catel, so their change
            // notifications must be raised by hand here.
            base.OnPropertyChanged(e);
            if (e.PropertyName.Equals(nameof(IsHost)))
            {
                RaisePropertyChanged(nameof(PasswordVisibility));
            }
            if (e.PropertyName.Equals(nameof(IsHost)))
            {
                RaisePropertyChanged(nameof(HostSettingsVisibility));
            }
            if (e.PropertyName.Equals(nameof(Encryption)))
            {
                RaisePropertyChanged(nameof(PasswordVisibility));
            }
        }

        protected override void ValidateFields(List<IFieldValidationResult> validationResults)
        {
            void ValidateField(System.Linq.Expressions.Expression<Func<string>> propertyExpression)
            {
                // The expression is compiled and invoked to read the current value; the same
                // expression tells the validation result which property the error belongs to.
                if (string.IsNullOrWhiteSpace(propertyExpression.Compile()()))
                {
                    validationResults.Add(FieldValidationResult.CreateError(propertyExpression, LanguageService.GetString("This field is required")));
                }
            }

            ValidateField(() => SSID);
            // Station mode never requires a password, so an empty one is accepted.
            if (IsHost && Encryption != WiFiHostEncryption.Open)
            {
                ValidateField(() => Password);
            }
        }

        protected override async Task<bool> SaveAsync()
        {
            try
            {
                var turntableApi = _devicesManagerService.TurnTableApi;
                var wiFiSettingsProvider = turntableApi.GetComponent<IWiFiSettingsProvider>();
                // The delay is set before any command is sent, so it applies to all the commands
                // below.
                await wiFiSettingsProvider.SetCustomEsp8266CommandsDelay(15000).ConfigureAwait(false);
                if (IsHost)
                {
                    // In the ESP8266 AT command set, CWMODE=2 selects access-point mode. CWSAP
                    // then takes SSID, password, channel and the encryption code, so the
                    // WiFiHostEncryption values must equal the module's numeric codes. With the
                    // defaults this sends "NetworkName","Password",6 followed by that code.
                    await wiFiSettingsProvider.ExecuteCustomEsp8266CommandAppendNewline("AT+CWMODE=2").ConfigureAwait(false);
                    await wiFiSettingsProvider
                        .ExecuteCustomEsp8266CommandAppendNewline($"AT+CWSAP=\"{EscapeAtArgument(SSID)}\",\"{EscapeAtArgument(Password)}\",{Channel},{(int)Encryption}")
                        .ConfigureAwait(false);
                }
                else
                {
                    // CWMODE=1 selects station mode, and CWJAP joins the named network; channel
                    // and encryption are not sent because the network defines them.
                    await wiFiSettingsProvider.ExecuteCustomEsp8266CommandAppendNewline("AT+CWMODE=1").ConfigureAwait(false);
                    await wiFiSettingsProvider.ExecuteCustomEsp8266CommandAppendNewline("AT+CWJAP=\"" + EscapeAtArgument(SSID) + "\",\"" + EscapeAtArgument(Password) + "\"").ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during WiFi setup");
                // After an error the method still falls through to base.SaveAsync, so the dialog's
                // save goes ahead even when the device was not configured.
                await _messageService.ShowErrorAsync(e).ConfigureAwait(false);
            }

            return await base.SaveAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Null or empty values are returned unchanged. Backslashes are escaped first so the
        /// backslashes added for quotes and commas are not doubled; for example, a"b,c becomes
        /// a\"b\,c.
        /// </summary>
        private static string EscapeAtArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace(",", "\\,");
        }
    }
}
