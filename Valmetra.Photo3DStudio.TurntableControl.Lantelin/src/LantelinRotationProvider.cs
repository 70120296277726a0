/*
 * Drives turntable rotation through the shared command runner and converts between degrees and
 * motor steps using the steps-per-round value. Methods without the Start prefix run one command
 * and await its completion, while the Start variants return the running command for the caller to
 * wait on or observe. Steps per round, maximum speed and initial speed are fetched from the device
 * once and cached, and callers may override steps per round locally.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    internal sealed class LantelinRotationProvider : LantelinApiComponentBase, IRotationProvider
    {
        /// <summary>
        /// Steps per round reported by the device; null until the first GetStepsPerRound query, and
        /// never cleared afterwards.
        /// </summary>
        private int? _stepsPerRound;
        /// <summary>
        /// Caller-set value that takes precedence over the device value while it is not null.
        /// </summary>
        private int? _overriddenStepsPerRound;
        private double? _maxAllowedDegreesPerSecond;
        private double? _initialDegreesPerSecond;

        public LantelinRotationProvider(LantelinCommandRunner commandRunner) : base(commandRunner)
        {
        }

        public async Task CancelRotation()
        {
            using var command = new CancelRotationCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task<int> GetStepsPerRound()
        {
            // The override wins even when a device value is cached, so disabling it falls back to
            // the cached value without a new query.
            if (_overriddenStepsPerRound.HasValue)
                return _overriddenStepsPerRound.Value;

            if (_stepsPerRound.HasValue)
                return _stepsPerRound.Value;

            using (var command = new GetStepsPerRoundCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
                // Stored only after the wait completes, so an exception from the command leaves
                // the cache empty and the next call queries again.
                _stepsPerRound = command.StepsPerRound;
            }

            return _stepsPerRound.Value;
        }

        public async Task RotateDegrees(double degrees)
        {
            var steps = await this.GetSteps(degrees).ConfigureAwait(false);
            using var command = new RotateStepsCommand(steps);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task RotateSteps(int steps)
        {
            using var command = new RotateStepsCommand(steps);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task RotateInfinite(bool clockwise)
        {
            using var command = new RotateInfiniteCommand(clockwise);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task<ITurntableCommand> StartRotateDegreesCommand(double degrees)
        {
            var steps = await this.GetSteps(degrees).ConfigureAwait(false);
            // Nothing here disposes the command, unlike the awaited methods, so disposal is left
            // to whoever receives it.
            return CommandRunner.RunCommand(new RotateStepsCommand(steps));
        }

        public Task<ITurntableCommand> StartRotateStepsCommand(int steps)
        {
            var command = CommandRunner.RunCommand(new RotateStepsCommand(steps));
            // No awaiting is needed here, so the already started command is wrapped in a completed
            // task to fit the asynchronous signature.
            return Task.FromResult<ITurntableCommand>(command);
        }

        public Task<ITurntableCommand> StartRotateInfiniteCommand(bool clockwise)
        {
            var command = CommandRunner.RunCommand(new RotateInfiniteCommand(clockwise));
            return Task.FromResult<ITurntableCommand>(command);
        }

        public Task<ITurntableCommand> StartCancelRotationCommand()
        {
            var command = CommandRunner.RunCommand(new CancelRotationCommand());
            return Task.FromResult<ITurntableCommand>(command);
        }

        public async Task SetTargetSpeed(double degreesPerSecond)
        {
            var steps = await this.GetSteps(degreesPerSecond).ConfigureAwait(false);
            using var command = new SetTargetSpeedCommand(steps);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task<double> GetMaxAllowedSpeed()
        {
            // The cache holds degrees, not steps, so a later steps-per-round override does not
            // change a speed that is already cached.
            if (_maxAllowedDegreesPerSecond.HasValue)
                return _maxAllowedDegreesPerSecond.Value;

            using var command = new GetMaxAllowedSpeedCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

            var degreesPerSecond = await this.GetDegrees(command.MaxAllowedStepsPerSecond).ConfigureAwait(false);
            _maxAllowedDegreesPerSecond = degreesPerSecond;
            return degreesPerSecond;
        }

        public async Task<double> GetInitialSpeed()
        {
            if (_initialDegreesPerSecond.HasValue)
                return _initialDegreesPerSecond.Value;

            using var command = new GetInitialSpeedCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

            var degreesPerSecond = await this.GetDegrees(command.InitialStepsPerSecond).ConfigureAwait(false);
            _initialDegreesPerSecond = degreesPerSecond;
            return degreesPerSecond;
        }

        public void OverrideStepsPerRound(int newStepsPerRound)
        {
            // Only positive values are accepted; the override affects later conversions but leaves
            // the cached speeds as they are.
            if (newStepsPerRound <= 0)
                throw new ArgumentException($"{nameof(newStepsPerRound)} <= 0");
            _overriddenStepsPerRound = newStepsPerRound;
        }

        public void DisableStepsPerRoundOverride()
        {
            // The next GetStepsPerRound returns the cached device value, or queries the device if
            // none is cached yet.
            _overriddenStepsPerRound = null;
        }

        internal void UpdateCachedInitialSpeed(double value)
        {
            // Replaces the cached initial speed in degrees per second without querying the device;
            // later GetInitialSpeed calls return this value.
            _initialDegreesPerSecond = value;
        }
    }
}
