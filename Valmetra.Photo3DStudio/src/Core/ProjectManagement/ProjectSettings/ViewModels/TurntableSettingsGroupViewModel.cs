/*
 * View model for the turntable settings page that edits relative speed and acceleration on the
 * model through Catel's ViewModelToModel mapping and shows both as absolute numbers. Each absolute
 * value comes from the Lerp extension applied to the rotation provider's initial and maximum speed
 * and the relative value, read from the current turntable API. InitializeAsync subscribes to API
 * and turntable configuration changes and loads the current API, and CloseAsync unsubscribes from
 * both. A change to a relative value, the API or the configuration refreshes the formatted
 * strings. While auto control is on, acceleration follows target speed.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    internal sealed class TurntableSettingsGroupViewModel : ProjectSettingsGroupBaseViewModel
    {
        private readonly IValmetraDevicesManagerService _turnTableManagerService;
        private readonly IApplicationConfigurationProviderService _applicationConfiguration;

        public TurntableSettingsGroupViewModel(
            TurntableSettingsGroup settingsGroup,
            IValmetraDevicesManagerService turnTableManagerService,
            ILanguageService languageService,
            IApplicationConfigurationProviderService applicationConfiguration)
            : base(languageService)
        {
            SettingsGroup = settingsGroup;
            _turnTableManagerService = turnTableManagerService;
            _applicationConfiguration = applicationConfiguration;
        }

        public override string Title => LanguageService.GetString("Turntable settings");
        
        /// <summary>
        /// The ViewModelToModel properties read and write same-named properties of this model. With
        /// IEditableObject support off, Catel keeps no edit snapshot to roll back, so edits go
        /// straight to the model.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public TurntableSettingsGroup SettingsGroup
        {
            get { return GetValue<TurntableSettingsGroup>(SettingsGroupProperty); }
            set { SetValue(SettingsGroupProperty, value); }
        }

        public static readonly PropertyData SettingsGroupProperty = RegisterProperty(nameof(SettingsGroup), typeof(TurntableSettingsGroup), null);

        /// <summary>
        /// Gets or sets the RelativeTargetSpeed value.
        /// </summary>
        [ViewModelToModel]
        public double RelativeTargetSpeed
        {
            get { return GetValue<double>(RelativeTargetSpeedProperty); }
            set { SetValue(RelativeTargetSpeedProperty, value); }
        }

        public static readonly PropertyData RelativeTargetSpeedProperty = RegisterProperty(nameof(RelativeTargetSpeed), typeof(double), null,
            (sender, e) => ((TurntableSettingsGroupViewModel)sender).OnRelativeTargetSpeedChanged());

        /// <summary>
        /// Gets or sets the RelativeAcceleration value.
        /// </summary>
        [ViewModelToModel]
        public double RelativeAcceleration
        {
            get { return GetValue<double>(RelativeAccelerationProperty); }
            set { SetValue(RelativeAccelerationProperty, value); }
        }

        public static readonly PropertyData RelativeAccelerationProperty = RegisterProperty(nameof(RelativeAcceleration), typeof(double), null);

        /// <summary>
        /// Gets or sets the IsAccelerationAutoControlEnabled value.
        /// </summary>
        [ViewModelToModel]
        public bool IsAccelerationAutoControlEnabled
        {
            get { return GetValue<bool>(IsAccelerationAutoControlEnabledProperty); }
            set { SetValue(IsAccelerationAutoControlEnabledProperty, value); }
        }

        public static readonly PropertyData IsAccelerationAutoControlEnabledProperty = RegisterProperty(nameof(IsAccelerationAutoControlEnabled), typeof(bool), null,
            (sender, e) => ((TurntableSettingsGroupViewModel)sender).OnIsAccelerationAutoControlEnabledChanged());

        /// <summary>
        /// Gets the absolute target speed, formatted for display.
        /// </summary>
        public string AbsoluteTargetSpeedFormatted
        {
            get
            {
                // The getter shows "0" when there is no API, when the API is not component-based,
                // or when it has no rotation provider.
                var rotationProvider = (Api as IComponentBasedDeviceApi)?.GetComponent<IRotationProvider>();
                if (rotationProvider == null)
                {
                    return 0.ToString();
                }

                // Both bounds are read synchronously through Result on every get, so each refresh
                // of this string queries the provider again.
                var minSpeed = rotationProvider.GetInitialSpeed().Result;
                var maxSpeed = rotationProvider.GetMaxAllowedSpeed().Result;

                var currentAbsoluteSpeed = minSpeed.Lerp(maxSpeed, RelativeTargetSpeed);

                // N1 gives one decimal with group separators, so 1234.56 shows as 1,234.6 in an
                // en-US culture.
                return $"{currentAbsoluteSpeed:N1}";
            }
        }

        /// <summary>
        /// Gets the absolute acceleration, formatted for display.
        /// </summary>
        public string AbsoluteAccelerationFormatted
        {
            get
            {
                var rotationProvider = (Api as IComponentBasedDeviceApi)?.GetComponent<IRotationProvider>();
                if (rotationProvider == null)
                {
                    return 0.ToString();
                }

                var minSpeed = rotationProvider.GetInitialSpeed().Result;
                var maxSpeed = rotationProvider.GetMaxAllowedSpeed().Result;

                // Acceleration is scaled over the same initial-to-maximum speed bounds as target
                // speed, and no separate acceleration range is read.
                var currentAbsoluteAcceleration = minSpeed.Lerp(maxSpeed, RelativeAcceleration);

                return $"{currentAbsoluteAcceleration:N1}";
            }
        }

        /// <summary>
        /// Api is a registered property rather than a field so that assigning it raises a change,
        /// which OnPropertyChanged turns into refreshes of both formatted strings.
        /// </summary>
        private ITurntableApi Api
        {
            get { return GetValue<ITurntableApi>(ApiProperty); }
            set { SetValue(ApiProperty, value); }
        }

        public static readonly PropertyData ApiProperty = RegisterProperty(nameof(Api), typeof(ITurntableApi), null);

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Subscribing before loading the current API means a change that arrives between the
            // two steps is still applied.
            _turnTableManagerService.TurntableApiChanged += OnTurntableApiChanged;
            _applicationConfiguration.Configuration.Turntable.PropertyChanged += TurntableConfigurationOnPropertyChanged;
            OnTurntableApiChanged(_turnTableManagerService);
        }

        protected override Task CloseAsync()
        {
            // Removes both handlers added in InitializeAsync, so the service and the configuration
            // no longer call into this closed view model.
            _turnTableManagerService.TurntableApiChanged -= OnTurntableApiChanged;
            _applicationConfiguration.Configuration.Turntable.PropertyChanged -= TurntableConfigurationOnPropertyChanged;
            return base.CloseAsync();
        }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The formatted strings are computed rather than stored, so their notifications are
            // raised here whenever an input changes: the relative value they scale, or the API
            // that supplies the bounds.
            if (e.PropertyName.Equals(nameof(RelativeTargetSpeed)))
            {
                RaisePropertyChanged(nameof(AbsoluteTargetSpeedFormatted));
            }

            if (e.PropertyName.Equals(nameof(RelativeAcceleration)))
            {
                RaisePropertyChanged(nameof(AbsoluteAccelerationFormatted));
            }

            if (e.PropertyName.Equals(nameof(Api)))
            {
                RaisePropertyChanged(nameof(AbsoluteTargetSpeedFormatted));
                RaisePropertyChanged(nameof(AbsoluteAccelerationFormatted));
            }
        }

        /// <summary>
        /// A configuration change does not replace the API object, so the Api change is raised by
        /// hand to make both strings re-read the speed bounds.
        /// </summary>
        private void TurntableConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When settings change, refresh everything that depends on the API.
            RaisePropertyChanged(nameof(Api));
        }

        private void OnTurntableApiChanged(IValmetraDevicesManagerService sender)
        {
            // A null API makes both formatted strings fall back to "0".
            Api = sender.TurnTableApi;
        }

        private void OnRelativeTargetSpeedChanged()
        {
            // Example: with auto control on, setting RelativeTargetSpeed to 0.7 sets
            // RelativeAcceleration to 0.7, which also reaches the model and refreshes
            // AbsoluteAccelerationFormatted.
            if (IsAccelerationAutoControlEnabled)
            {
                RelativeAcceleration = RelativeTargetSpeed;
            }
        }

        private void OnIsAccelerationAutoControlEnabledChanged()
        {
            // Reusing the speed handler means enabling auto control copies the current speed at
            // once, while disabling it leaves acceleration unchanged.
            OnRelativeTargetSpeedChanged();
        }
    }
}
