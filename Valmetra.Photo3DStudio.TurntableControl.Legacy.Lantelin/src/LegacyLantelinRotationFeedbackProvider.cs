/*
 * Reports the turntable's angle in degrees. It reads the current step count on request, sets how
 * often the device sends position notifications, and turns unsolicited step notifications into a
 * degrees event. All step and degree conversions go through the supplied rotation provider.
 */
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;
using System;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    internal sealed class LegacyLantelinRotationFeedbackProvider : LantelinApiComponentBase, IRotationFeedbackProvider
    {
        readonly IRotationProvider _rotationProvider;

        public LegacyLantelinRotationFeedbackProvider(LegacyLantelinCommandRunner commandRunner, IRotationProvider rotationProvider) : base(commandRunner)
        {
            _rotationProvider = rotationProvider;
            // Through this subscription, step counts that arrive with no GetCurrentStepsCommand
            // pending are raised as CurrentDegreesNotifyReceived.
            commandRunner.CurrentStepsMessageReceived += CommandRunnerOnCurrentStepsMessageReceived;
        }
        public event TypedEventHandler<IRotationFeedbackProvider, double> CurrentDegreesNotifyReceived;

        public async Task DisableNotifications()
        {
            // A steps-per-notify value of zero turns notifications off. This is also why
            // SetDegreesPerNotify rejects zero.
            using (var command = new SetStepsPerNotifyCommand(0))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        public async Task<double> GetCurrentDegrees()
        {
            using (var command = new GetCurrentStepsCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
                // CurrentSteps is read only after the command has finished, when the runner has
                // passed it the reported value. That value is then converted to degrees.
                return await _rotationProvider.GetDegrees(command.CurrentSteps).ConfigureAwait(false);
            }
        }

        public async Task SetDegreesPerNotify(double degrees)
        {
            // Zero and negative intervals are rejected, because zero is reserved for
            // DisableNotifications.
            if(degrees <= 0)
            {
                throw new ArgumentException("Notifications degrees interval must be positive.");
            }
            var steps = await _rotationProvider.GetSteps(degrees).ConfigureAwait(false);
            using (var command = new SetStepsPerNotifyCommand(steps))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }

        void CommandRunnerOnCurrentStepsMessageReceived(LegacyLantelinCommandRunner sender, string message)
        {
            try
            {
                var steps = int.Parse(message);
                var degrees = _rotationProvider.GetDegrees(steps).Result;
                CurrentDegreesNotifyReceived?.Invoke(this, degrees);
            }
            catch (Exception)
            {
                // Any failure, including a parse error or an exception thrown by an event
                // subscriber, is rethrown here as InvalidDataReceivedException.
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
