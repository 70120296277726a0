/*
 * Exercises shared building blocks: AsyncSerialQueue, InvokeAsync on AsyncTypedEventHandler,
 * EnhancedFileSystemWatcher, the step and degree conversions on IRotationProvider, and the status
 * waits of TurntableCommandBase. TestCommand lets a test set Status directly.
 * FixedStepsRotationProvider supplies only a steps-per-round figure. Each test builds its own
 * objects, so the tests share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Common
{
    public class CommonLayerTests
    {
        [Fact]
        public async Task SerialQueueRunsJobsInOrderAndSurvivesAFailedOne()
        {
            var queue = new AsyncSerialQueue();
            var order = new List<int>();

            // The first job takes 100 ms, so the result [1, 3] can only come from the queue
            // holding the later jobs until the first has finished.
            var first = queue.Enqueue(async () => { await Task.Delay(100); order.Add(1); });
            // The delegate throws at once instead of returning a faulted task; the queue still
            // hands that exception to this job's task and goes on to the third job.
            var failing = queue.Enqueue(() => throw new InvalidOperationException("job failed"));
            var third = queue.Enqueue(() => { order.Add(3); return Task.CompletedTask; });

            await first;
            await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
            await third;
            Assert.Equal(new[] { 1, 3 }, order);
        }

        [Fact]
        public async Task InvokeAsyncAwaitsEachSubscriberInTurn()
        {
            var order = new List<string>();
            AsyncTypedEventHandler<object, string> handler = null;
            // The first handler waits 100 ms before adding its entry, so the order asserted below
            // shows InvokeAsync awaits it before calling the second handler.
            handler += async (_, args) => { await Task.Delay(100); order.Add("first " + args); };
            handler += (_, args) => { order.Add("second " + args); return Task.CompletedTask; };

            Assert.True(await handler.InvokeAsync(this, "x"));
            Assert.Equal(new[] { "first x", "second x" }, order);

            // InvokeAsync is an extension, so it can be called on a null delegate; it then returns
            // false, where it returned true with handlers attached.
            handler = null;
            Assert.False(await handler.InvokeAsync(this, "y"));
        }

        [Fact]
        public async Task FileWatcherDropsARepeatWithinItsInterval()
        {
            var directory = Directory.CreateTempSubdirectory().FullName;
            var file = Path.Combine(directory, "image.jpg");
            File.WriteAllText(file, "a");
            var notices = 0;
            using (var watcher = new EnhancedFileSystemWatcher(directory, 5000))
            {
                // Changed may be raised off the test's thread, so the count is incremented with
                // Interlocked.
                watcher.Changed += (_, _) => Interlocked.Increment(ref notices);
                watcher.EnableRaisingEvents = true;

                File.AppendAllText(file, "b");
                await Task.Delay(300);
                // The second append comes 300 ms after the first, inside the 5000 interval given
                // to the watcher, so only one notice is expected. The watcher is disposed before
                // the count is read, so no notice arrives late.
                File.AppendAllText(file, "c");
                await Task.Delay(500);
            }

            Assert.Equal(1, notices);
            Directory.Delete(directory, true);
        }

        [Fact]
        public async Task StepsAndDegreesConvertByTheStepsPerRound()
        {
            // With 3200 steps per round, 800 steps are 800 / 3200 × 360 = 90 degrees. 45.01
            // degrees are 45.01 / 360 × 3200 ≈ 400.09 steps, returned as 400. -180 degrees give
            // -1600, so the sign is kept.
            var rotation = new FixedStepsRotationProvider(3200);

            Assert.Equal(90d, await rotation.GetDegrees(800));
            Assert.Equal(400, await rotation.GetSteps(45.01));
            Assert.Equal(-1600, await rotation.GetSteps(-180));
        }

        [Fact]
        public async Task CommandWaitsEndWithItsStatus()
        {
            var command = new TestCommand();
            var processing = command.WaitEnterProcessingStateAsync();
            var finish = command.WaitFinishAsync();

            command.SetStatus(TurntableCommandStatus.Processing);
            await processing.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(finish.IsCompleted);

            command.SetStatus(TurntableCommandStatus.Success);
            await finish.WaitAsync(TimeSpan.FromSeconds(5));

            var failed = new TestCommand();
            // The status is already Failed before WaitFinishAsync is called, so the wait also
            // reacts to a status already set, not only to later changes.
            failed.SetStatus(TurntableCommandStatus.Failed);
            await Assert.ThrowsAsync<TurntableOperationFailedException>(() => failed.WaitFinishAsync().WaitAsync(TimeSpan.FromSeconds(5)));
        }

        private sealed class TestCommand : TurntableCommandBase
        {
            public void SetStatus(TurntableCommandStatus status) => Status = status;
        }

        /// <summary>
        /// Every member except GetStepsPerRound throws, so the conversions tested above can rely
        /// only on the steps-per-round figure.
        /// </summary>
        private sealed class FixedStepsRotationProvider : IRotationProvider
        {
            private readonly int _stepsPerRound;

            public FixedStepsRotationProvider(int stepsPerRound) => _stepsPerRound = stepsPerRound;

            public Task<int> GetStepsPerRound() => Task.FromResult(_stepsPerRound);

            public Task CancelRotation() => throw new NotSupportedException();
            public Task RotateDegrees(double degrees) => throw new NotSupportedException();
            public Task RotateSteps(int steps) => throw new NotSupportedException();
            public Task RotateInfinite(bool clockwise) => throw new NotSupportedException();
            public Task<ITurntableCommand> StartRotateDegreesCommand(double degrees) => throw new NotSupportedException();
            public Task<ITurntableCommand> StartRotateStepsCommand(int steps) => throw new NotSupportedException();
            public Task<ITurntableCommand> StartRotateInfiniteCommand(bool clockwise) => throw new NotSupportedException();
            public Task<ITurntableCommand> StartCancelRotationCommand() => throw new NotSupportedException();
            public Task SetTargetSpeed(double degreesPerSecond) => throw new NotSupportedException();
            public Task<double> GetMaxAllowedSpeed() => throw new NotSupportedException();
            public Task<double> GetInitialSpeed() => throw new NotSupportedException();
            public void OverrideStepsPerRound(int newStepsPerRound) => throw new NotSupportedException();
            public void DisableStepsPerRoundOverride() => throw new NotSupportedException();
        }
    }
}
