/*
 * Reports the turntable's angle in degrees. Queries read the step counter through the command
 * runner, and notifications are configured by sending a steps-per-notify interval. Incoming step
 * notifications are handed to OnStepsNotifyReceived, which converts the steps to degrees with the
 * shared rotation provider and raises CurrentDegreesNotifyReceived.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    internal sealed class LantelinRotationFeedbackProvider : LantelinApiComponentBase, IRotationFeedbackProvider
    {
        /// <summary>
        /// Number of leading characters of a notification that come before the step count;
        /// everything after them must parse as an int.
        /// </summary>
        private const int MessageTextLength = 13;
        private readonly IRotationProvider _rotationProvider;

        public LantelinRotationFeedbackProvider(LantelinCommandRunner commandRunner, IRotationProvider rotationProvider) :
            base(commandRunner)
        {
            _rotationProvider = rotationProvider;
        }

        public event TypedEventHandler<IRotationFeedbackProvider, double>? CurrentDegreesNotifyReceived;

        public async Task DisableNotifications()
        {
            // An interval of zero steps turns notifications off; SetDegreesPerNotify rejects zero,
            // so this is the only way to send it.
            using var command = new SetStepsPerNotifyCommand(0);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task<double> GetCurrentDegrees()
        {
            using var command = new GetCurrentStepsCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            return await _rotationProvider.GetDegrees(command.CurrentSteps).ConfigureAwait(false);
        }

        public async Task SetDegreesPerNotify(double degrees)
        {
            if (degrees <= 0)
                throw new ArgumentException("Notifications degrees interval must be positive.");

            var steps = await _rotationProvider.GetSteps(degrees).ConfigureAwait(false);
            using var command = new SetStepsPerNotifyCommand(steps);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        internal void OnStepsNotifyReceived(string message)
        {
            // Substring throws ArgumentOutOfRangeException for a message shorter than 13
            // characters; a long enough message whose remainder is not an integer raises
            // InvalidDataReceivedException instead.
            if (!int.TryParse(message.Substring(MessageTextLength), out var steps))
                throw new InvalidDataReceivedException("Unable to parse CurrentSteps message");
            // The method is not async, so it waits synchronously for the conversion before raising
            // the event.
            var degrees = _rotationProvider.GetDegrees(steps).Result;
            CurrentDegreesNotifyReceived?.Invoke(this, degrees);
        }
    }
}
