/*
 * Simulates turntable rotation by keeping a position in degrees and either raising stepwise
 * notifications or playing a tone while time passes. RotateDegrees picks its mode from the notify
 * interval set through the feedback provider. With a positive interval it moves in interval-sized
 * steps and calls FeedbackReceived. Otherwise it plays a sine tone whose pitch follows the
 * interpolated position. The command-starting methods only create FakeTurntableCommand objects
 * whose wait time equals the rotation duration, and they leave the position unchanged.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using NAudio.Wave;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.FakeImplementation.Commands;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using ArgumentException = System.ArgumentException;
using Convert = System.Convert;
using Math = System.Math;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    internal sealed class FakeRotationProvider : IRotationProvider
    {
        public Task CancelRotation()
        {
            return Task.CompletedTask;
        }

        public Task<int> GetStepsPerRound()
        {
            return Task.FromResult(this._overriddenStepsPerRound ?? DefaultStepsPerRound);
        }

        public async Task RotateDegrees(double degreesToRotate)
        {
            // Example with an interval of 5: rotating 15 degrees from 358 gives notifications at
            // 3, 8 and 13, each 10 ms apart.
            if (this._degreesPerNotify > 0.0)
            {
                while (degreesToRotate >= this._degreesPerNotify)
                {
                    this._currentPositionDegrees += this._degreesPerNotify;
                    if (this._currentPositionDegrees > 360.0)
                    {
                        this._currentPositionDegrees -= 360.0;
                    }

                    this._feedbackProvider.FeedbackReceived(this._currentPositionDegrees);
                    degreesToRotate -= this._degreesPerNotify;
                    await Task.Delay(10).ConfigureAwait(false);
                }
            }
            else
            {
                // The duration in milliseconds is the absolute angle divided by the current speed,
                // so 90 degrees at 10 degrees per second gives 9000 ms. A speed of 0 makes this
                // conversion throw OverflowException.
                int duration = Convert.ToInt32(Math.Abs(degreesToRotate / this._currentSpeed) * 1000);
                var sw = new Stopwatch();
                sw.Start();
                var waveProvider = new SineWaveProvider32(() =>
                {
                    // Interpolates from the start position, which stays unchanged until playback
                    // ends, and folds the result back into the 0 to 360 range with a single
                    // correction.
                    double currentDegree = this._currentPositionDegrees + sw.ElapsedMilliseconds * degreesToRotate / duration;
                    if (currentDegree > 360.0)
                    {
                        currentDegree -= 360.0;
                    }

                    if (currentDegree < 0.0)
                    {
                        currentDegree += 360.0;
                    }

                    // Maps 0 to 360 degrees linearly onto a 200 to 400 Hz tone, so 180 degrees
                    // sounds at 300 Hz.
                    return Convert.ToSingle(200.0 + currentDegree * 200.0 / 360.0);
                }) { Amplitude = 0.25f };

                var waveOut = new WaveOutEvent();
                waveOut.Init(waveProvider);
                waveOut.Play();
                // The tone provider never reports an end, so playback lasts until Stop is called
                // after the computed duration.
                await Task.Delay(duration).ConfigureAwait(false);
                waveOut.Stop();
                waveOut.Dispose();
                // The position advances only after playback, so the tone callback above
                // interpolates from the start instead of counting the move twice.
                this._currentPositionDegrees += degreesToRotate;
                if (this._currentPositionDegrees > 360.0)
                {
                    this._currentPositionDegrees -= 360.0;
                }

                if (this._currentPositionDegrees < 0.0)
                {
                    this._currentPositionDegrees += 360.0;
                }
            }
        }

        public async Task RotateSteps(int steps)
        {
            double degrees = await this.GetDegrees(steps).ConfigureAwait(false);
            await this.RotateDegrees(degrees).ConfigureAwait(false);
        }

        public Task RotateInfinite(bool clockwise)
        {
            return Task.CompletedTask;
        }

        public Task<ITurntableCommand> StartRotateDegreesCommand(double degrees)
        {
            // Example: 45 degrees at 10 degrees per second gives a 4500 ms wait, and the tracked
            // position does not move.
            var command = new FakeTurntableCommand(Convert.ToInt32(Math.Abs(degrees / this._currentSpeed * 1000)));
            return Task.FromResult<ITurntableCommand>(command);
        }

        public async Task<ITurntableCommand> StartRotateStepsCommand(int steps)
        {
            double degrees = await this.GetDegrees(steps).ConfigureAwait(false);
            return new FakeTurntableCommand(Convert.ToInt32(Math.Abs(degrees / this._currentSpeed * 1000)));
        }

        public Task<ITurntableCommand> StartRotateInfiniteCommand(bool clockwise)
        {
            var command = new FakeTurntableCommand();
            return Task.FromResult<ITurntableCommand>(command);
        }

        public Task<ITurntableCommand> StartCancelRotationCommand()
        {
            var command = new FakeTurntableCommand();
            return Task.FromResult<ITurntableCommand>(command);
        }

        public Task SetTargetSpeed(double degreesPerSecond)
        {
            // Stored as given and used by every later duration calculation, both in RotateDegrees
            // and in the command factories.
            this._currentSpeed = degreesPerSecond;
            return Task.CompletedTask;
        }

        public Task<double> GetMaxAllowedSpeed()
        {
            return Task.FromResult(this._maxSpeed);
        }

        public Task<double> GetInitialSpeed()
        {
            return Task.FromResult(this._initialSpeed);
        }

        public void OverrideStepsPerRound(int newStepsPerRound)
        {
            // Only positive counts are accepted. DisableStepsPerRoundOverride returns
            // GetStepsPerRound to the default of 12800.
            if (newStepsPerRound <= 0)
            {
                throw new ArgumentException("newStepsPerRound <= 0");
            }

            this._overriddenStepsPerRound = newStepsPerRound;
        }

        public void DisableStepsPerRoundOverride()
        {
            this._overriddenStepsPerRound = null;
        }

        /// <summary>
        /// Called by FakeTurntableApi's constructor. RotateDegrees needs this link before
        /// notifications are enabled.
        /// </summary>
        internal void SetFeedbackProvider(FakeRotationFeedbackProvider rotationFeedbackProvider)
        {
            this._feedbackProvider = rotationFeedbackProvider;
        }

        internal void SetDegreesPerNotify(double degrees)
        {
            this._degreesPerNotify = degrees;
        }

        private readonly double _maxSpeed = 200.0;
        private readonly double _initialSpeed = 10.0;
        private FakeRotationFeedbackProvider _feedbackProvider;
        private double _currentSpeed = 10.0;
        private double _degreesPerNotify;
        private const int DefaultStepsPerRound = 12800;
        private int? _overriddenStepsPerRound;
        private double _currentPositionDegrees;
    }
}
