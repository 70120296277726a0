/*
 * Drives rotation of legacy turntables by sending one text command per operation through the
 * shared command runner, awaiting its finish in the blocking methods. Each blocking rotate method,
 * and StartRotateDegreesCommand, enables the engine through the engine lock provider before
 * moving. Speed operations first detect the turntable profile from steps per round. That value
 * comes from a manual override, else a cached firmware answer, else the 5120 fallback. The cache
 * and override live on this instance, so another provider instance queries the firmware again.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    /// <summary>
    /// Rotation for legacy LANTELIN turntables; each call sends one short text command through the
    /// shared command runner.
    /// </summary>
    internal sealed class LegacyLantelinRotationProvider : LantelinApiComponentBase, IRotationProvider
    {
        /// <summary>
        /// Used when the firmware reports a zero or negative count or the query fails with
        /// TurntableOperationFailedException; being below 32000, it always selects the Lantelin
        /// profile.
        /// </summary>
        private const int DefaultStepsPerRound = 5120;
        /// <summary>
        /// Used to switch the engine on before rotations.
        /// </summary>
        private readonly IEngineLockControlProvider _engineLockControlProvider;
        private readonly IVersionInfoProvider _versionInfoProvider;

        /// <summary>
        /// Firmware-reported or fallback steps per round, null until the first successful
        /// GetStepsPerRound.
        /// </summary>
        private int? _stepsPerRound;
        /// <summary>
        /// Set by OverrideStepsPerRound; when non-null it takes priority over _stepsPerRound.
        /// </summary>
        private int? _overriddenStepsPerRound;

        public bool ShouldUseHalfStepsPerRound { get; set; } = true;

        public LegacyLantelinRotationProvider(LegacyLantelinCommandRunner commandRunner,
            IEngineLockControlProvider engineLockControlProvider,
            IVersionInfoProvider versionInfoProvider)
            : base(commandRunner)
        {
            _engineLockControlProvider = engineLockControlProvider;
            _versionInfoProvider = versionInfoProvider;
        }

        public async Task CancelRotation()
        {
            // The using block ties the command's lifetime to this call; the Start variants below
            // return the running command and leave disposal to the caller.
            using (CancelRotationCommand command = new CancelRotationCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        public async Task<int> GetStepsPerRound()
        {
            // The override is checked before the cache and never written into it, so
            // DisableStepsPerRoundOverride brings back the earlier source.
            if (_overriddenStepsPerRound.HasValue)
            {
                return _overriddenStepsPerRound.Value;
            }

            //cache result
            if (_stepsPerRound.HasValue)
            {
                return _stepsPerRound.Value;
            }

            // Exceptions other than TurntableOperationFailedException propagate and leave the
            // cache null, so the next call asks the firmware again.
            try
            {
                //try to get value from firmware
                using (GetStepsPerRoundCommand command = new GetStepsPerRoundCommand())
                {
                    await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

                    // A reply of 0 or -5 falls back to 5120; whichever value is chosen is cached
                    // for all later calls.
                    _stepsPerRound = command.StepsPerRound > 0 ? command.StepsPerRound : DefaultStepsPerRound;
                }
            }
            catch (TurntableOperationFailedException)
            {
                //firmware unsupported, use legacy NON-stored value
                _stepsPerRound = DefaultStepsPerRound;
            }
            
            return _stepsPerRound.Value;
        }

        public async Task RotateDegrees(double degrees)
        {
            // The engine is enabled before the step count is computed and the move is sent, so a
            // failure in either later step leaves the engine enabled.
            await _engineLockControlProvider.SetEngineEnabled(true).ConfigureAwait(false);

            int steps = await this.GetSteps(degrees).ConfigureAwait(false);

            using (RotateStepsCommand command = new RotateStepsCommand(steps))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        public async Task RotateSteps(int steps)
        {
            await _engineLockControlProvider.SetEngineEnabled(true).ConfigureAwait(false);

            using (RotateStepsCommand command = new RotateStepsCommand(steps))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        public async Task RotateInfinite(bool clockwise)
        {
            await _engineLockControlProvider.SetEngineEnabled(true).ConfigureAwait(false);

            using (RotateInfiniteCommand command = new RotateInfiniteCommand(clockwise))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        public async Task<ITurntableCommand> StartRotateDegreesCommand(double degrees)
        {
            await _engineLockControlProvider.SetEngineEnabled(true).ConfigureAwait(false);
            
            int steps = await this.GetSteps(degrees).ConfigureAwait(false);

            // Not wrapped in using: the running command is returned and the caller owns it.
            RotateStepsCommand command = new RotateStepsCommand(steps);
            return CommandRunner.RunCommand(command);
        }

        /// <summary>
        /// Unlike StartRotateDegreesCommand, this sends no engine enable; the runner's command is
        /// wrapped in an already completed task.
        /// </summary>
        public Task<ITurntableCommand> StartRotateStepsCommand(int steps)
        {
            RotateStepsCommand command = new RotateStepsCommand(steps);
            return Task.FromResult<ITurntableCommand>(CommandRunner.RunCommand(command));
        }

        public Task<ITurntableCommand> StartRotateInfiniteCommand(bool clockwise)
        {
            RotateInfiniteCommand command = new RotateInfiniteCommand(clockwise);
            return Task.FromResult<ITurntableCommand>(CommandRunner.RunCommand(command));
        }

        public Task<ITurntableCommand> StartCancelRotationCommand()
        {
            CancelRotationCommand command = new CancelRotationCommand();
            return Task.FromResult<ITurntableCommand>(CommandRunner.RunCommand(command));
        }

        public async Task SetTargetSpeed(double degreesPerSecond)
        {
            // Lantelin at 50 degrees per second gives (50 - 7) * 25 = 1075, sent as "s1075"; Rd120
            // at 2 gives 2 / 0.015625 = 128 units, then 128 * 25 = 3200.
            LegacyTurntableInfo turntableInfo = await GetTurntableType().ConfigureAwait(false);
            int firmwareSpeed = turntableInfo.ConvertDegreesPerSecondToFirmwareSpeed(degreesPerSecond);

            using (SetTargetSpeedCommand command = new SetTargetSpeedCommand(firmwareSpeed))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        public async Task<double> GetMaxAllowedSpeed()
        {
            // Gives 96 for Lantelin, 320 * 0.015625 = 5 for Rd120, and 10 for Rd120Synchro, in
            // degrees per second.
            LegacyTurntableInfo turntableInfo = await GetTurntableType().ConfigureAwait(false);

            return turntableInfo.MaxDegreesPerSecond;
        }

        public async Task<double> GetInitialSpeed()
        {
            // Gives the profile minimum: 8 for Lantelin, 8 * 0.015625 = 0.125 for Rd120, and 0.125
            // for Rd120Synchro.
            LegacyTurntableInfo turntableInfo = await GetTurntableType().ConfigureAwait(false);

            return turntableInfo.MinDegreesPerSecond;
        }

        public void OverrideStepsPerRound(int newStepsPerRound)
        {
            // Zero or negative counts are rejected; the cached firmware value stays untouched.
            if (newStepsPerRound <= 0)
            {
                throw new ArgumentException("newStepsPerRound <= 0");
            }

            _overriddenStepsPerRound = newStepsPerRound;
        }

        public void DisableStepsPerRoundOverride()
        {
            // After this, GetStepsPerRound returns the cached value, or queries the firmware if
            // nothing is cached yet.
            _overriddenStepsPerRound = null;
        }

        /// <summary>
        /// Detection relies on steps per round: below 32000 means LANTELIN; otherwise an Arduino runner
        /// reporting "v4" means the synchro model, and anything else means Rd120.
        /// </summary>
        internal async Task<LegacyTurntableInfo> GetTurntableType()
        {
            int stepsPerRound = await GetStepsPerRound().ConfigureAwait(false);

            // A value of exactly 32000 is not Lantelin; an override below 32000 forces the
            // Lantelin profile whatever the firmware says.
            if (stepsPerRound < 32000)
            {
                return LegacyTurntableInfo.Lantelin;
            }
            
            // The version is only queried for counts of 32000 or more.
            TurntableVersionInfo versionInfo = await _versionInfoProvider.GetVersionInfo().ConfigureAwait(false);
            // Both conditions are needed: "v4" on a runner that is not an Arduino still yields
            // Rd120.
            if (CommandRunner.IsArduino && versionInfo.FirmwareVersion == "v4")
            {
                return LegacyTurntableInfo.Rd120Synchro;
            }

            return LegacyTurntableInfo.Rd120;
        }
    }
}
