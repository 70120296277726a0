/*
 * Exercises the fake turntable API through its component interfaces after the same Initialize call
 * device discovery makes. One test collects position notifications across two successive
 * rotations. The other times a started command through its Processing and Success states. Every
 * awaited turntable task is capped by Bound, so a stalled fake fails the test instead of hanging
 * the run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.FakeImplementation;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.FakeTurntable
{
    public class FakeTurntableApiTests
    {
        /// <summary>
        /// Ten seconds is far above the half-second rotation timed below; WaitAsync throws
        /// TimeoutException once it passes.
        /// </summary>
        static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        /// <summary>Creates the API the way the fake devices manager (DeviceDiscovery) does.</summary>
        static async Task<FakeTurntableApi> Connect()
        {
            var api = new FakeTurntableApi();
            await api.Initialize();
            return api;
        }

        [Fact]
        public async Task RotationWithNotificationsReportsTheComputedPositions()
        {
            using var api = await Connect();
            var feedback = api.GetComponent<IRotationFeedbackProvider>();
            var positions = new List<double>();
            feedback.CurrentDegreesNotifyReceived += (_, degrees) => positions.Add(degrees);
            // Notifications fire on each 30-degree point crossed, so the rotation below must start
            // only after this setting is awaited.
            await feedback.SetDegreesPerNotify(30);

            var rotation = api.GetComponent<IRotationProvider>();
            await rotation.RotateDegrees(100).WaitAsync(Bound);
            await rotation.RotateDegrees(300).WaitAsync(Bound);

            // The second rotation continues from 100, so it crosses the points 120 to 390; 360 is
            // reported as 360 while 390 comes back as 30.
            Assert.Equal(new double[] { 30, 60, 90, 120, 150, 180, 210, 240, 270, 300, 330, 360, 30 }, positions);
        }

        [Fact]
        public async Task StartedRotationFinishesAfterTheTimeItsSpeedGives()
        {
            using var api = await Connect();
            var rotation = api.GetComponent<IRotationProvider>();
            await rotation.SetTargetSpeed(100);

            using var command = await rotation.StartRotateDegreesCommand(50);
            // The clock starts once the command is started, so it measures the rotation itself and
            // not the speed setting.
            var clock = Stopwatch.StartNew();
            await command.WaitEnterProcessingStateAsync().WaitAsync(Bound);
            Assert.Equal(TurntableCommandStatus.Processing, command.Status);
            await command.WaitFinishAsync().WaitAsync(Bound);

            Assert.Equal(TurntableCommandStatus.Success, command.Status);
            // Fifty degrees at speed 100 give about 500 ms; the lower bound 450 leaves slack under
            // that, and 5000 fails a command that ignores the speed.
            Assert.InRange(clock.ElapsedMilliseconds, 450, 5000);
        }
    }
}
