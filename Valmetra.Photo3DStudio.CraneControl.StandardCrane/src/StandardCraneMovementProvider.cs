/*
 * Carries out crane movement: reading the raw position, starting moves by position or angle,
 * sending the "c" command, and reading the arm angle. Start methods return the command without
 * waiting for it to finish, while the read methods await completion. Angles from 0 to 90 map
 * linearly and in reverse onto the cached limits: 0° is MaxPosition and 90° is MinPosition.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane
{
    internal class StandardCraneMovementProvider : StandardCraneApiComponentBase, ICraneMovementProvider
    {
        private readonly ICraneInfoProvider _craneInfoProvider;

        /// <summary>
        /// Waits for completion, after which the getter throws unless the command succeeded.
        /// </summary>
        public async Task<int> GetCurrentPosition()
        {
            using var command = new GetCurrentPositionCommand();
            await CommandRunner.RunCommand(command)
                .WaitFinishAsync()
                .ConfigureAwait(false);

            return command.CurrentPosition;
        }

        public StandardCraneMovementProvider(StandardCraneCommandRunner commandRunner,
            ICraneInfoProvider craneInfoProvider)
            : base(commandRunner)
        {
            _craneInfoProvider = craneInfoProvider;
        }

        public async Task<ITurntableCommand> StartMoveToPositionCommand(int targetPosition)
        {
            var craneInfo = await _craneInfoProvider.GetCraneInfo();
            // Inclusive limits: with minimum 0 and maximum 1000, 1000 is accepted and 1001 throws.
            if (targetPosition < craneInfo.MinPosition || targetPosition > craneInfo.MaxPosition)
                throw new ArgumentOutOfRangeException();

            var result = CommandRunner.RunCommand(new MoveCommand(targetPosition));
            // Returned immediately as Processing; the runner sets the final status when
            // "#p<target>.#SUCCESS" or FAIL arrives.
            result.SetStatus(TurntableCommandStatus.Processing);

            return result;
        }

        public async Task<ITurntableCommand> StartMoveToAngleCommand(int targetAngle)
        {
            // Accepts 0 to 90 inclusive.
            if (targetAngle < 0 || targetAngle > 90)
                throw new ArgumentOutOfRangeException();

            var targetPosition = await ConvertDegreesToPosition(targetAngle);

            return await StartMoveToPositionCommand(targetPosition);
        }

        public Task<ITurntableCommand> StartCancelMovementCommand()
        {
            var cmd = new CancelMoveCommand();
            // Sent without waiting for completion; the caller waits on the returned command.
            return Task.FromResult((ITurntableCommand) CommandRunner.RunCommand(cmd));
        }

        public async Task<int> GetArmPositionDegrees()
        {
            var command = new GetCurrentPositionCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

            return await ConvertPositionToDegrees(command.CurrentPosition);
        }

        private async Task<int> ConvertDegreesToPosition(int angle)
        {
            var craneInfo = await _craneInfoProvider.GetCraneInfo();
            // With minimum 0 and maximum 1000, 30° gives 30 × 11.11 = 333.33, rounded to 333, so
            // position 667. Convert.ToInt32 rounds halves to even.
            return craneInfo.MaxPosition - Convert.ToInt32(angle * ((craneInfo.MaxPosition - craneInfo.MinPosition) / 90.0));
        }

        private async Task<int> ConvertPositionToDegrees(int position)
        {
            var craneInfo = await _craneInfoProvider.GetCraneInfo();
            // With limits 0 and 1000, position 667 gives 333 / 1000 × 90 = 29.97, rounded to 30.
            // Equal limits give NaN or infinity, which Convert.ToInt32 rejects with
            // OverflowException.
            return Convert.ToInt32((craneInfo.MaxPosition - position) / (double) (craneInfo.MaxPosition - craneInfo.MinPosition) * 90.0);
        }
    }
}
