/*
 * Simulates crane arm movement by storing the target position at once, kept within the limits read
 * from the info provider. Angles from 0 to 90 degrees map linearly onto positions: 0 degrees is
 * the maximum position and 90 degrees is the minimum. The arm starts at the maximum position,
 * which is 0 degrees. The returned commands are placeholders that do no movement work.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.FakeImplementation.Commands;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.CraneControl.FakeImplementation
{
    public class FakeCraneMovementProvider : ICraneMovementProvider
    {
        private readonly int _minPosition;
        private readonly int _maxPosition;
        private int _currentPosition;

        public FakeCraneMovementProvider(FakeCraneInfoProvider infoProvider)
        {
            // Reading Result here does not block, because the fake provider returns a completed
            // task.
            var infoTask = infoProvider.GetCraneInfo();
            _minPosition = infoTask.Result.MinPosition;
            _maxPosition = infoTask.Result.MaxPosition;
            _currentPosition = infoTask.Result.MaxPosition;
        }

        public Task<int> GetArmPositionDegrees()
        {
            return Task.FromResult(ConvertPositionToDegrees(_currentPosition));
        }

        public Task<ITurntableCommand> StartMoveToPositionCommand(int targetPosition)
        {
            if (targetPosition < _minPosition || targetPosition > _maxPosition)
                throw new ArgumentOutOfRangeException();

            _currentPosition = targetPosition;

            return Task.FromResult<ITurntableCommand>(new FakeTurntableCommand());
        }

        public Task<ITurntableCommand> StartMoveToAngleCommand(int targetAngle)
        {
            if (targetAngle < 0 || targetAngle > 90)
                throw new ArgumentOutOfRangeException();

            var targetPosition = ConvertDegreesToPosition(targetAngle);
            return StartMoveToPositionCommand(targetPosition);
        }

        public Task<ITurntableCommand> StartCancelMovementCommand()
        {
            return Task.FromResult<ITurntableCommand>(new FakeTurntableCommand());
        }

        private int ConvertDegreesToPosition(int angle)
        {
            // Rounds to the nearest integer. For example, with limits 200 and 920, 45 degrees
            // gives 920 − 45 × 8 = 560.
            return _maxPosition - Convert.ToInt32(angle * ((_maxPosition - _minPosition) / 90.0));
        }

        private int ConvertPositionToDegrees(int position)
        {
            // The inverse mapping: with the same limits, position 560 gives (920 − 560) / 720 × 90
            // = 45.
            return Convert.ToInt32(((_maxPosition - position) / (double) (_maxPosition - _minPosition)) * 90);
        }
    }
}
