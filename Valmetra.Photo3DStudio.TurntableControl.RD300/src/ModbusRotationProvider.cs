/*
 * Implements rotation control on top of ModbusCommandRunner by creating one register command per
 * operation and by converting between degrees per second and the device's raw speed units through
 * the steps-per-round count. The blocking methods run a command, await WaitFinishAsync and dispose
 * the command in a using block. The Start methods return the running command instead and leave its
 * disposal to the caller. An optional override replaces the steps-per-round value read from the
 * device in every conversion made here.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300
{
    /// <summary>
    /// Provides rotation of the turntable.
    /// </summary>
    internal sealed class ModbusRotationProvider : ModbusTurntableApiComponentBase, IRotationProvider
    {
        /// <summary>
        /// Null means steps per round is read from the device each time; a value set through
        /// OverrideStepsPerRound is always greater than zero.
        /// </summary>
        private int? _overriddenStepsPerRound;

        public ModbusRotationProvider(ModbusCommandRunner commandRunner) : base(commandRunner)
        {
        }

        /// <inheritdoc />
        public async Task<double> GetDegreesPerSecondFromSpeed(ushort speed)
        {
            var stepsPerRound = await GetStepsPerRound().ConfigureAwait(false);

            // This is the inverse of GetSpeedFromDegreesPerSecond: with 3600 steps per round, a
            // speed of 240 gives 15 × 240 / 3600 = 1 degree per second.
            return 15d * speed / stepsPerRound;
        }

        /// <inheritdoc />
        public async Task<ushort> GetSpeedFromDegreesPerSecond(double degreesPerSecond)
        {
            var stepsPerRound = await GetStepsPerRound().ConfigureAwait(false);

            // Multiplying by 24/360 is the same as dividing by 15, so 3600 steps per round at 1
            // degree per second gives 240.
            var targetSpeed = stepsPerRound * degreesPerSecond * 24d / 360;

            // Math.Round rounds halves to even, and Convert.ToUInt16 throws OverflowException for
            // a rounded result below 0 or above 65535.
            return Convert.ToUInt16(Math.Round(targetSpeed));
        }

        /// <inheritdoc />
        public async Task<int> GetStepsPerRound()
        {
            if (_overriddenStepsPerRound != null)
            {
                return _overriddenStepsPerRound.Value;
            }

            using (var command = new GetStepsPerRoundCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

                return command.StepsPerRound;
            }
        }

        /// <inheritdoc />
        public async Task SetTargetSpeed(double degreesPerSecond)
        {
            // The conversion runs before the command is built, so an out-of-range speed throws
            // before anything is written.
            var speed = await GetSpeedFromDegreesPerSecond(degreesPerSecond).ConfigureAwait(false);

            using (var command = new SetTargetSpeedCommand(speed))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task RotateDegrees(double degrees)
        {
            var steps = await this.GetSteps(degrees).ConfigureAwait(false);

            using (var command = new RotateStepsCommand(steps))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task RotateSteps(int steps)
        {
            using (var command = new RotateStepsCommand(steps))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task RotateInfinite(bool clockwise)
        {
            // The extreme step counts serve as an endless turn in either direction;
            // RotateStepsCommand maps the sign of the count to the direction.
            var steps = clockwise ? int.MaxValue : int.MinValue;

            using (var command = new RotateStepsCommand(steps))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task<ITurntableCommand> StartRotateDegreesCommand(double degrees)
        {
            var steps = await this.GetSteps(degrees).ConfigureAwait(false);

            // The command is returned while it is still running and is not disposed here, so
            // disposal is left to the caller.
            return CommandRunner.RunCommand(new RotateStepsCommand(steps));
        }

        /// <inheritdoc />
        public Task<ITurntableCommand> StartRotateStepsCommand(int steps) =>
            Task.FromResult(CommandRunner.RunCommand(new RotateStepsCommand(steps)));

        /// <inheritdoc />
        public Task<ITurntableCommand> StartRotateInfiniteCommand(bool clockwise)
        {
            var steps = clockwise ? int.MaxValue : int.MinValue;

            return Task.FromResult(CommandRunner.RunCommand(new RotateStepsCommand(steps)));
        }

        /// <inheritdoc />
        public Task<ITurntableCommand> StartCancelRotationCommand() => Task.FromResult(
            CommandRunner.RunCommand(
                new CancelRotationCommand()));

        /// <inheritdoc />
        public async Task CancelRotation()
        {
            // Completion depends on CancelRotationCommand, which fails at once when nothing is
            // rotating and otherwise finishes when the device clears its cancellation flag.
            using (var command = new CancelRotationCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        /// <exception cref="Extensions.TurntableCommandException"></exception>
        public async Task<double> GetMaxAllowedSpeed()
        {
            using (var command = new GetMaxAllowedSpeedCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

                // The command is still in scope here, so its guarded MaxAllowedSpeed is read
                // before disposal and then converted to degrees per second.
                return await GetDegreesPerSecondFromSpeed(command.MaxAllowedSpeed).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        /// <exception cref="Extensions.TurntableCommandException"></exception>
        public async Task<double> GetInitialSpeed()
        {
            using (var command = new GetInitialSpeedCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

                return await GetDegreesPerSecondFromSpeed(command.InitialSpeed).ConfigureAwait(false);
            }
        }

        public void OverrideStepsPerRound(int newStepsPerRound)
        {
            // Zero and negative values are rejected, which keeps the divisor in
            // GetDegreesPerSecondFromSpeed away from zero whenever an override is in use.
            if (newStepsPerRound <= 0)
            {
                throw new ArgumentException($"{nameof(newStepsPerRound)} <= 0");
            }

            _overriddenStepsPerRound = newStepsPerRound;
        }

        /// <summary>
        /// Clearing the override makes the next conversion read steps per round from the device
        /// again.
        /// </summary>
        public void DisableStepsPerRoundOverride() => _overriddenStepsPerRound = null;
    }
}
