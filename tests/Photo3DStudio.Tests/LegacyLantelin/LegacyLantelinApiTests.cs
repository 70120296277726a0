/*
 * Tests the legacy API over a serial connection to a simulated legacy device. Connect opens the
 * device's port and initialises the API inside the ten-second Bound. The tests then check which
 * commands the device received and the state it ends in. The device's options decide whether
 * position feedback is kept, what steps-per-round value is used, and how speed and acceleration
 * are converted for the firmware.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Stubs.LegacyLantelinTurntable;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;
using Xunit;

namespace Photo3DStudio.Tests.LegacyLantelin
{
    public class LegacyLantelinApiTests
    {
        static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        /// <summary>Opens the port and initialises the API the way the devices manager (DeviceDiscovery) does.</summary>
        static async Task<LegacyLantelinApi> Connect(LegacyLantelinTurntable device)
        {
            // Same port settings as the other serial transport; the device supplies its own port
            // name.
            var serialPort = new SerialPort(device.PortName) { WriteTimeout = 500, BaudRate = 57600 };
            serialPort.Open();
            var api = new LegacyLantelinApi(new LegacyLantelinCommandRunner(new LegacyLantelinSerialMessagesTransport(serialPort)));
            await api.Initialize().WaitAsync(Bound);
            return api;
        }

        [Theory]
        [InlineData(true, true, 6400)]
        [InlineData(false, true, 6400)]
        [InlineData(true, false, 5120)]
        public async Task InitializeProbesTheDeviceAndKeepsFeedbackOnlyWhereItAnswers(bool reportsPosition, bool answersStepsPerRound, int stepsPerRound)
        {
            using var device = new LegacyLantelinTurntable { StepsPerRound = 6400, ReportsPosition = reportsPosition, AnswersStepsPerRound = answersStepsPerRound };
            using var api = await Connect(device);

            // Initialize sends these seven commands first, in this order, whatever the device
            // options are.
            Assert.Equal(new[] { "e1", "p1", "e1", "p-1", "e0", "i0", "m1" }, device.ReceivedCommands.Take(7));
            Assert.False(device.EngineEnabled);
            var version = await api.GetComponent<IVersionInfoProvider>().GetVersionInfo();
            Assert.Equal(("v3", TurntableModel.LantelinLegacy), (version.FirmwareVersion, version.Model));
            // When the device does not answer the steps-per-round query, 5120 is used instead of
            // the device's actual 6400.
            Assert.Equal(stepsPerRound, await api.GetComponent<IRotationProvider>().GetStepsPerRound());
            // Feedback is kept only when the device reports its position; otherwise the raw query
            // below fails.
            Assert.Equal(reportsPosition, api.HasComponent<IRotationFeedbackProvider>());
            if (!reportsPosition)
            {
                // The device's #Fail# reply surfaces as the command's exception.
                await Assert.ThrowsAsync<TurntableOperationFailedException>(
                    () => api.CommandRunner.RunCommand(new GetCurrentStepsCommand()).WaitFinishAsync().WaitAsync(Bound));
            }
        }

        [Fact]
        public async Task RotateDegreesTurnsTheTableAndNotifiesTheDegreesTurned()
        {
            using var device = new LegacyLantelinTurntable();
            using var api = await Connect(device);
            var feedback = api.GetComponent<IRotationFeedbackProvider>();
            var positions = new List<double>();
            feedback.CurrentDegreesNotifyReceived += (_, degrees) => positions.Add(degrees);

            await feedback.SetDegreesPerNotify(45);
            await api.GetComponent<IRotationProvider>().RotateDegrees(-90).WaitAsync(Bound);

            // A turn of -90 degrees leaves the device at 3840; read back as 270 degrees, that is
            // 0.75 of a 5120-step round.
            Assert.Equal(3840, device.Position);
            Assert.Equal(new[] { 45d, 90d }, positions);
            // Notifications count the degrees turned (45, 90) even though the turn is negative,
            // while the current position wraps into 0 to 360.
            Assert.Equal(270, await feedback.GetCurrentDegrees());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CancelStopsARunningRotation(bool infinite)
        {
            using var device = new LegacyLantelinTurntable();
            using var api = await Connect(device);
            var rotation = api.GetComponent<IRotationProvider>();

            // Ten full turns give the degrees command enough time to still be running when it is
            // cancelled.
            using var command = infinite ? await rotation.StartRotateInfiniteCommand(true) : await rotation.StartRotateDegreesCommand(3600);
            await command.WaitEnterProcessingStateAsync().WaitAsync(Bound);
            await rotation.CancelRotation().WaitAsync(Bound);
            await command.WaitFinishAsync().WaitAsync(Bound);

            // On this device a cancelled rotation ends as Success, not Canceled.
            Assert.Equal(TurntableCommandStatus.Success, command.Status);
            Assert.False(device.IsRotating);
        }

        [Theory]
        [InlineData(5120, false, 3, 8, 25, 580)]
        [InlineData(64000, false, 3, 0.125, 3200, 29)]
        [InlineData(64000, true, 4, 0.125, 1600, 40)]
        public async Task SpeedAndAccelerationReachTheDeviceInTheUnitsOfItsModel(
            int stepsPerRound, bool arduino, int version, double acceleration, int firmwareSpeed, int firmwareAcceleration)
        {
            using var device = new LegacyLantelinTurntable { StepsPerRound = stepsPerRound, Arduino = arduino, VersionNumber = version };
            using var api = await Connect(device);

            await api.GetComponent<IRotationProvider>().SetTargetSpeed(2).WaitAsync(Bound);
            await api.GetComponent<IAccelerationControlProvider>().SetAcceleration(acceleration).WaitAsync(Bound);

            // The same requested speed of 2 arrives as different firmware values depending on
            // steps per round, board type and firmware version.
            Assert.Equal((firmwareSpeed, firmwareAcceleration), (device.Speed, device.Acceleration));
        }

        [Fact]
        public async Task EngineLockPowersAndReleasesTheMotor()
        {
            using var device = new LegacyLantelinTurntable();
            using var api = await Connect(device);
            var engine = api.GetComponent<IEngineLockControlProvider>();

            await engine.SetEngineEnabled(true).WaitAsync(Bound);
            Assert.True(device.EngineEnabled);
            await engine.SetEngineEnabled(false).WaitAsync(Bound);
            Assert.False(device.EngineEnabled);
        }
    }
}
