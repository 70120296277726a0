/*
 * Backs the ribbon: it keeps its backstage open state in step with a shared backstage service,
 * exposes commands that open the keyboard-mapping and Wi-Fi setup dialogs, and opens the Wi-Fi
 * dialog on its own when the connected turntable qualifies. Handlers for service events are
 * attached in InitializeAsync and detached in CloseAsync, so they run only between those two
 * calls. The Wi-Fi check runs once at initialization and again each time the device manager
 * reports a new turntable API. That second run is posted through the dispatcher service instead of
 * running inside the event handler.
 */
using System;
using System.Threading.Tasks;
using Catel.Data;
using Catel.MVVM;
using Catel.Reflection;
using Catel.Runtime.Serialization;
using Catel.Services;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Orchestra.ViewModels;
using Serilog;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    /// <summary>
    /// RibbonControl view model.
    /// </summary>
    public sealed class RibbonViewModel : ViewModelBase
    {
        #region Dependency injection
        /// <summary>
        /// Injected services, kept for the lifetime of the view model.
        /// </summary>
        private readonly IUIVisualizerService _uiVisualizerService;
        private readonly IRibbonBackstageControlService _ribbonBackstageControlService;
        private readonly IValmetraDevicesManagerService _turntableManagerService;
        private readonly IDispatcherService _dispatcherService;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProvider;
        #endregion

        /// <summary>
        /// Stores the services and builds both commands. Only the Wi-Fi command gets a can-execute
        /// predicate, because that predicate also decides whether the dialog opens automatically.
        /// </summary>
        public RibbonViewModel(IUIVisualizerService uiVisualizerService, 
            IRibbonBackstageControlService ribbonBackstageControlService,
            IValmetraDevicesManagerService turntableManagerService, 
            IDispatcherService dispatcherService, 
            IApplicationConfigurationProviderService applicationConfigurationProvider)
        {
            _uiVisualizerService = uiVisualizerService;
            _ribbonBackstageControlService = ribbonBackstageControlService;
            _turntableManagerService = turntableManagerService;
            _dispatcherService = dispatcherService;
            _applicationConfigurationProvider = applicationConfigurationProvider;

            Title = AssemblyHelper.GetEntryAssembly().Title();

            ShowKeyboardMappings = new TaskCommand(OnShowKeyboardMappingsExecuteAsync);
            ShowWiFiSetup = new TaskCommand(OnShowWiFiSetupExecuteAsync, OnShowWiFiSetupCanExecute);
        }

        #region Properties
        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get
            {
                return "Photo3DStudio";
            }
        }

        /// <summary>
        /// Catel-registered property. Its value lives in the property bag, and SetValue raises the
        /// change notification.
        /// </summary>
        public static readonly PropertyData IsBackstageOpenProperty = RegisterProperty(nameof(IsBackstageOpen), typeof(bool));
        public bool IsBackstageOpen
        {
            get { return GetValue<bool>(IsBackstageOpenProperty); }

            set
            {
                // Setting the service raises IsBackstageOpenChanged, and the handler writes the
                // value back into this property. This guard ends that round trip once both sides
                // agree.
                if (IsBackstageOpen == value)
                {
                    return;
                }

                SetValue(IsBackstageOpenProperty, value);

                // Passes the change to the shared service so other listeners see it too.
                _ribbonBackstageControlService.IsBackstageOpen = value;
            }
        }

        public TaskCommand ShowKeyboardMappings { get; }
        public TaskCommand ShowWiFiSetup { get; }
        #endregion

        #region Overrides
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            _ribbonBackstageControlService.IsBackstageOpenChanged += RibbonBackstageControlServiceOnIsBackstageOpenChanged;
            _turntableManagerService.TurntableApiChanged += TurntableManagerServiceOnTurntableApiChanged;

            // Opens the Wi-Fi setup dialog at startup when the turntable and configuration already
            // qualify.
            if (ShowWiFiSetup.CanExecute())
            {
                ShowWiFiSetup.Execute();
            }
        }

        protected override Task CloseAsync()
        {
            _ribbonBackstageControlService.IsBackstageOpenChanged -= RibbonBackstageControlServiceOnIsBackstageOpenChanged;
            _turntableManagerService.TurntableApiChanged -= TurntableManagerServiceOnTurntableApiChanged;

            return base.CloseAsync();
        }
        #endregion

        /// <summary>
        /// Any exception while reading the API, its components or the configuration counts as
        /// false, so the command is disabled instead of throwing into the binding or the caller.
        /// </summary>
        private bool OnShowWiFiSetupCanExecute()
        {
            try
            {
                ITurntableApi turntableApi = _turntableManagerService.TurnTableApi;

                // The dialog is offered only for an LANTELIN turntable talking over a serial transport;
                // any other API or transport yields false here.
                bool hasLantelinSerialTransport = (turntableApi as TurntableControl.Lantelin.LantelinApi)?.CommandRunner?.Transport is TurntableControl.Lantelin.LantelinSerialMessagesTransport;
                // When turntableApi is null, the null-conditional makes this false.
                bool hasWiFiSettingsProvider = turntableApi?.GetComponent<IWiFiSettingsProvider>() != null;
                bool isAutomaticWiFiSetupWindowOpeningEnabled = _applicationConfigurationProvider.Configuration.Application.IsAutomaticWiFiSetupWindowOpeningEnabled;

                // All three conditions must hold. For example, a LANTELIN serial turntable with a
                // Wi-Fi settings provider still gives false when automatic opening is turned off
                // in the configuration.
                return hasLantelinSerialTransport && hasWiFiSettingsProvider && isAutomaticWiFiSetupWindowOpeningEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the Wi-Fi setup dialog and completes when it closes.
        /// </summary>
        private async Task OnShowWiFiSetupExecuteAsync()
        {
            await _uiVisualizerService.ShowDialogAsync<WiFiSetupViewModel>();
        }

        private void TurntableManagerServiceOnTurntableApiChanged(IValmetraDevicesManagerService sender)
        {
            // The dispatcher task is discarded with Forget, so the event handler returns at once
            // and does not wait for the dialog.
            _dispatcherService.InvokeAsync(() =>
            {
                if (ShowWiFiSetup.CanExecute())
                {
                    ShowWiFiSetup.Execute();
                }
                else
                {
                    // When the dialog is not opened, a change notification is raised for the
                    // command property so bindings re-read it against the new API.
                    RaisePropertyChanged(nameof(ShowWiFiSetup));
                }
                
            }).Forget();
        }

        /// <summary>
        /// Copies the service state through the property setter, whose equality guard stops a value
        /// that is already set from echoing back.
        /// </summary>
        private void RibbonBackstageControlServiceOnIsBackstageOpenChanged(IRibbonBackstageControlService sender)
        {
            IsBackstageOpen = sender.IsBackstageOpen;
        }

        /// <summary>
        /// Shows the keyboard mapping customization dialog and completes when it closes.
        /// </summary>
        private async Task OnShowKeyboardMappingsExecuteAsync()
        {
            await _uiVisualizerService.ShowDialogAsync<KeyboardMappingsCustomizationViewModel>();
        }
    }
}
