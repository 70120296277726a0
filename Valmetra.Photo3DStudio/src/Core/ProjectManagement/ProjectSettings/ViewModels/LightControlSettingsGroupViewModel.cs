/*
 * Binds a light control settings group to the view and sends lamp brightness to the lights control
 * service. When the view model initializes, it subscribes to turntable API changes and runs that
 * handler once. Whenever the turntable exposes a light control provider, the handler reads the
 * device version synchronously and rebuilds Lamps from the device model and the current lamps.
 * Brightness edits, the enabled flag and the lock-together flag all send their updates through
 * PostBrightnessUpdate, limited to ActiveLamps. Closing unsubscribes everything and can switch
 * every channel to zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Catel;
using Catel.Collections;
using Catel.MVVM;
using OneOf.Types;
using Orchestra.Services.Extensions;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Serilog;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    internal sealed class LightControlSettingsGroupViewModel : ProjectSettingsGroupBaseViewModel
    {
        private readonly IValmetraDevicesManagerService _devicesManager;
        private readonly ILightsControlService _lightsControlService;

        public LightControlSettingsGroupViewModel(LightControlSettingsGroup settingsGroup,
            Catel.Services.ILanguageService languageService,
            IValmetraDevicesManagerService deviceManager,
            ILightsControlService lightsControlService)
            : base(languageService)
        {
            _devicesManager = deviceManager;
            _lightsControlService = lightsControlService;
            this.SettingsGroup = settingsGroup;
        }

        public override string Title => LanguageService.GetString("Light control settings");

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public LightControlSettingsGroup SettingsGroup { get; set; }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel]
        public IReadOnlyList<Lamp> Lamps { get; set; }


        /// <summary>
        /// Built anew on each read, so it always follows Lamps and IsBrightnessLockedTogether.
        /// Unlocked, it keeps lamps whose Channel is the first OneOf case, and locked it keeps the
        /// second; for example, two lamps of the first case plus one of the second give two
        /// unlocked and one locked. A null Lamps yields an empty array.
        /// </summary>
        public Lamp[] ActiveLamps => Lamps switch
        {
            null => Array.Empty<Lamp>(),
            { } when !IsBrightnessLockedTogether => Lamps.Where(l => l.Channel.IsT0).ToArray(),
            _ => Lamps.Where(l => l.Channel.IsT1).ToArray()
        };

        /// <summary>
        /// Visible only when a turntable API is present and reports a light control provider; a
        /// null API counts as false.
        /// </summary>
        public Visibility LightControlsVisibility
            => VisibilityHelper.GetVisibility(_devicesManager.TurnTableApi?.HasComponent<ILightControlProvider>() == true);


        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel]
        public bool AreLampsEnabled { get; set; }
        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel]
        public bool IsBrightnessLockedTogether { get; set; }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel]
        public bool ShouldTurnOffLightsOnExit { get; set; }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);

            _devicesManager.TurntableApiChanged += DevicesManagerOnTurntableApiChanged;

            // Runs the handler once so that a turntable connected before the subscription still
            // gets its layout and visibility.
            DevicesManagerOnTurntableApiChanged(_devicesManager);
        }

        protected override async Task CloseAsync()
        {
            await base.CloseAsync().ConfigureAwait(false);

            _devicesManager.TurntableApiChanged -= DevicesManagerOnTurntableApiChanged;
            // Detaches lamp handlers so that brightness edits no longer post updates once the view
            // model has closed.
            Lamps?.ForEach(lamp => lamp.PropertyChanged -= OnLampPropertyChanged);

            if (ShouldTurnOffLightsOnExit)
            {
                _lightsControlService.PostBrightnessUpdate(new All(), 0);
            }
        }

        /// <summary>
        /// Switching on resends each active lamp's stored brightness; switching off sets every
        /// channel to zero through All, while the lamps keep their values.
        /// </summary>
        private void OnAreLampsEnabledChanged()
        {
            if (AreLampsEnabled)
            {
                SyncBrightness();
            }
            else
            {
                _lightsControlService.PostBrightnessUpdate(new All(), 0);
            }
        }

        private void OnIsBrightnessLockedTogetherChanged()
        {
            if (AreLampsEnabled)
            {
                SyncBrightness();
            }

            // ActiveLamps is computed, so the view must be told explicitly when the lock flag
            // changes which lamps it returns.
            RaisePropertyChanged(nameof(ActiveLamps));
        }

        private void SyncBrightness()
        {
            // Sends one update per active lamp, using that lamp's own channel and current
            // brightness.
            ActiveLamps.ForEach(lamp => _lightsControlService.PostBrightnessUpdate(lamp.Channel, lamp.Brightness));
        }

        /// <summary>
        /// Catel.Fody calls this when Lamps changes. A lamp's slider sets its Brightness, which is
        /// pushed while lamps are enabled and the lamp is one of the active ones; the view's
        /// sliders follow ActiveLamps, which changes with Lamps.
        /// </summary>
        private void OnLampsChanged()
        {
            Lamps?.ForEach(lamp => lamp.PropertyChanged += OnLampPropertyChanged);
            RaisePropertyChanged(nameof(ActiveLamps));
        }

        private void OnLampPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Contains checks against a freshly computed ActiveLamps, so a lamp of the inactive
            // channel kind never posts.
            if (e.PropertyName == nameof(Lamp.Brightness) && AreLampsEnabled && sender is Lamp lamp && ActiveLamps.Contains(lamp))
            {
                _lightsControlService.PostBrightnessUpdate(lamp.Channel, lamp.Brightness);
            }
        }


        private void DevicesManagerOnTurntableApiChanged(IValmetraDevicesManagerService? sender)
        {
            if (sender.TurnTableApi?.GetComponent<ILightControlProvider>() is not null)
            {
                // Blocks until the version query completes, because this handler is synchronous.
                var version = sender.TurnTableApi!.GetComponent<IVersionInfoProvider>().GetVersionInfo().GetAwaiter()
                    .GetResult();

                // Passes the current lamps to the layout generator, and the assignment goes
                // through to the model, which triggers OnLampsChanged.
                Lamps = LightControlLayouts.GenerateLayout(version.Model, Lamps);
            }

            // Raised on every API change, so the controls hide again once the provider disappears;
            // Lamps is left as it was.
            RaisePropertyChanged(nameof(LightControlsVisibility));
        }
    }
}
