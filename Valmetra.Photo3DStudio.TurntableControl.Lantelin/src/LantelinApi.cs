/*
 * Builds a turntable API over one command runner, creating every feature provider up front;
 * providers that work in degrees share the rotation provider for step conversion. Initialization
 * starts the transport, leaves legacy mode and brings the device to an idle state. It then
 * registers only the components that the firmware version, feature list and model allow, and
 * starts the watchdog. Disposal runs both ways: disposing the API disposes the runner, and a
 * runner that is disposed on its own disposes the API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	/// <summary>
	/// Turntable API over the LANTELIN text protocol; the feature components it exposes depend on the
	/// firmware version and features the device reports.
	/// </summary>
	public sealed class LantelinApi : ComponentBasedDeviceApiBase, ITurntableApi
	{
		public LantelinApi(LantelinCommandRunner commandRunner)
		{
			CommandRunner = commandRunner;
			CommandRunner.Disposed += OnCommandRunnerDisposed;
			CommandRunner.GlobalMessageReceived += OnGlobalMessageReceived;

			_rotationProvider = new LantelinRotationProvider(commandRunner);
			_engineLockControlProvider = new LantelinEngineLockControlProvider(commandRunner);
			_accelerationControlProvider = new LantelinAccelerationControlProvider(commandRunner, _rotationProvider);
			_extendedRotationProvider = new LantelinExtendedRotationProvider(commandRunner, _rotationProvider);
			_manualRotationProvider = new LantelinManualRotationProvider(commandRunner, _rotationProvider);
			_rotationFeedbackProvider = new LantelinRotationFeedbackProvider(commandRunner, _rotationProvider);
			_versionInfoProvider = new LantelinVersionInfoProvider(commandRunner);
			_embeddedPhotoShootingProvider = new LantelinEmbeddedPhotoShootingProvider(commandRunner, _rotationProvider);
			_accumulatedStepsCountProvider = new LantelinAccumulatedStepsCountProvider(commandRunner);
			_wiFiSettingsProvider = new LantelinWiFiSettingsProvider(commandRunner);
			_lightControlProvider = new LantelinLightControlProvider(commandRunner);
		}

		public LantelinCommandRunner CommandRunner { get; }

		public string ConnectionInfo
		{
			get
			{
				try
				{
					// Any exception from the transport is swallowed, so this property always
					// yields a string.
					return CommandRunner.Transport.ConnectionInfo;
				}
				catch (Exception)
				{
					return "Unknown connection";
				}
			}
		}

		protected override async Task OnInitializing()
		{
			// Listening starts before the legacy-mode request because the reply that releases that
			// wait arrives through the transport's receive events.
			CommandRunner.Transport.StartListening();

			await CommandRunner.WaitDisableLegacyModeAsync().ConfigureAwait(false);

			// Manual mode is switched off and any running rotation is cancelled before the step
			// moves below are sent.
			if (await _manualRotationProvider.GetManualRotationModeEnabled().ConfigureAwait(false))
			{
				await _manualRotationProvider.SetManualRotationModeEnabled(false).ConfigureAwait(false);
			}

			if (await _extendedRotationProvider.GetIsRotating().ConfigureAwait(false))
			{
				await _rotationProvider.CancelRotation().ConfigureAwait(false);
			}

			// One step forward and then one step back leaves the net position unchanged.
			await _rotationProvider.RotateSteps(1).ConfigureAwait(false);
			await _rotationProvider.RotateSteps(-1).ConfigureAwait(false);

			await _engineLockControlProvider.SetEngineEnabled(false).ConfigureAwait(false);

			// These seven components are registered for every device; the others depend on the
			// version info read below.
			var components = new List<ITurntableApiComponent>
			{
				_rotationProvider, _accelerationControlProvider, _engineLockControlProvider,
				_extendedRotationProvider, _manualRotationProvider, _rotationFeedbackProvider, _versionInfoProvider,
			};

			var versionInfo = await _versionInfoProvider.GetVersionInfo().ConfigureAwait(false);

			// Strips the prefix and parses the rest as an integer: "MFTv5" gives 5, which adds the
			// step counter. A remainder that is not a plain integer makes int.Parse throw, which
			// aborts initialization.
			if (int.Parse(versionInfo.FirmwareVersion.Replace("MFTv", string.Empty)) >= 5)
			{
				components.Add(_accumulatedStepsCountProvider);
			}

			if (versionInfo.Features.Contains("SUPPORT_PHOTO_SHOOTING"))
			{
				components.Add(_embeddedPhotoShootingProvider);
			}

			if (versionInfo.Features.Contains("SUPPORT_WIFI"))
			{
				components.Add(_wiFiSettingsProvider);
			}

			if (versionInfo.Model == TurntableModel.SX60)
			{
				components.Add(_lightControlProvider);
			}

			InitializeComponents(components);

			// The watchdog starts only after all setup commands have run. The flag is set last, so
			// global messages are ignored until the components are registered.
			CommandRunner.StartConnectionWatchdog();
			_isInitialized = true;
		}

		/// <summary>
		/// Only the runner is disposed here. Its Disposed event calls back into Dispose, and the
		/// runner's IsDisposed check makes that second call return at once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CommandRunner?.Dispose();
			}
		}

		private void OnCommandRunnerDisposed(IDisposableExtended sender)
		{
			Dispose();
		}

		private void OnGlobalMessageReceived(LantelinCommandRunner sender, string message)
		{
			if (!_isInitialized)
			{
				return;
			}

			// Only messages that begin with "CurrentSteps:" are recognized; any other global
			// message throws inside the runner's receive handler.
			if (message.IndexOf("CurrentSteps:", StringComparison.Ordinal) == 0)
			{
				_rotationFeedbackProvider.OnStepsNotifyReceived(message);
			}
			else
			{
				throw new InvalidDataReceivedException("Unable to determine the type of the received global message.");
			}
		}

		private readonly LantelinRotationProvider _rotationProvider;
		private readonly LantelinExtendedRotationProvider _extendedRotationProvider;
		private readonly LantelinManualRotationProvider _manualRotationProvider;
		private readonly LantelinRotationFeedbackProvider _rotationFeedbackProvider;
		private readonly LantelinVersionInfoProvider _versionInfoProvider;
		private readonly LantelinEmbeddedPhotoShootingProvider _embeddedPhotoShootingProvider;
		private readonly LantelinAccelerationControlProvider _accelerationControlProvider;
		private readonly LantelinEngineLockControlProvider _engineLockControlProvider;
		private readonly LantelinAccumulatedStepsCountProvider _accumulatedStepsCountProvider;
		private readonly LantelinWiFiSettingsProvider _wiFiSettingsProvider;
		private readonly LantelinLightControlProvider _lightControlProvider;

		private bool _isInitialized;
	}
}
