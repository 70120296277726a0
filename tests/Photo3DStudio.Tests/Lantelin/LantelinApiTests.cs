/*
 * Drives the API over both of its transports against a simulated device whose state the tests read
 * back directly. Connect opens either a pseudo-terminal serial port or a loopback TCP connection,
 * wraps it in the transport and command runner, and initialises the API. Each test then goes
 * through the API's components and compares the device's raw values with what was requested. On
 * this device 10 steps make one degree: 90 degrees become 900 steps, and a speed of 90 arrives as
 * 900. Dispose releases the API before the device.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Stubs;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin;
using Xunit;

namespace Photo3DStudio.Tests.Lantelin
{
    /// <summary>LantelinApi against the stand-in turntable, built on each transport as DeviceDiscovery's device search builds it.</summary>
    public sealed class LantelinApiTests : IDisposable
    {
        /// <summary>
        /// Created per test instance; the Theory test replaces it with one that reports a given
        /// version before it connects.
        /// </summary>
        private LantelinTurntable _device = new LantelinTurntable();
        /// <summary>
        /// Set by Connect and disposed in Dispose; the null check there covers a test that fails
        /// before connecting.
        /// </summary>
        private LantelinApi _api;

        private async Task<LantelinApi> Connect(bool serial = false)
        {
            if (serial)
            {
                // Port settings as device discovery uses them; the port name comes from the
                // simulated device's pseudo-terminal.
                var serialPort = new SerialPort(_device.OpenPty()) { WriteTimeout = 500, BaudRate = 57600 };
                serialPort.Open();
                _api = new LantelinApi(new LantelinCommandRunner(new LantelinSerialMessagesTransport(serialPort)));
            }
            else
            {
                var tcpClient = new TcpClient();
                // ListenTcp returns the loopback port the simulated device listens on.
                tcpClient.Connect("127.0.0.1", _device.ListenTcp());
                _api = new LantelinApi(new LantelinCommandRunner(new LantelinNetworkMessagesTransport(tcpClient)));
            }

            await _api.Initialize();
            // An API that hit an error while initialising would be disposed, so this catches
            // failures that Initialize itself does not throw.
            Assert.False(_api.IsDisposed);
            return _api;
        }

        private T Get<T>() where T : class => _api.GetComponent<T>();

        public void Dispose()
        {
            _api?.Dispose();
            _device.Dispose();
        }

        [Theory]
        [InlineData(true, "MFTv5 STEP_MOTOR_DRIVER_TYPE=SX60 SUPPORT_PHOTO_SHOOTING SUPPORT_WIFI", TurntableModel.SX60)]
        [InlineData(false, "MFTv4 STEP_MOTOR_DRIVER_TYPE=LANTELIN", TurntableModel.Lantelin)]
        public async Task InitializeBringsTheTableToRestAndEnablesWhatTheVersionReports(bool serial, string version, TurntableModel model)
        {
            _device = new LantelinTurntable(version);
            await Connect(serial);

            var info = await Get<IVersionInfoProvider>().GetVersionInfo();
            Assert.Equal(model, info.Model);
            // The version string decides the model: the SX60 one, which lists photo shooting and
            // WiFi support, enables the four optional components, while the older model gets only
            // the basic ones.
            bool full = model == TurntableModel.SX60;
            Assert.Equal(full, _api.HasComponent<IAccumulatedStepsCountProvider>());
            Assert.Equal(full, _api.HasComponent<IEmbeddedPhotoShootingProvider>());
            Assert.Equal(full, _api.HasComponent<IWiFiSettingsProvider>());
            Assert.Equal(full, _api.HasComponent<ILightControlProvider>());
            Assert.True(_api.HasComponent<IRotationFeedbackProvider>());
            // The test move there and back, then the engine released.
            Assert.Equal((0, 2ul, false), (_device.CurrentSteps, _device.AccumulatedSteps, _device.EngineEnabled));
        }

        [Fact]
        public async Task RotationsMoveTheTableAndFeedbackFollows()
        {
            await Connect();
            var feedback = Get<IRotationFeedbackProvider>();
            var rotation = Get<IRotationProvider>();
            var notified = new List<double>();
            feedback.CurrentDegreesNotifyReceived += (_, degrees) => { lock (notified) notified.Add(degrees); };
            await feedback.SetDegreesPerNotify(30);

            await rotation.RotateDegrees(90);
            Assert.Equal(90, await feedback.GetCurrentDegrees());
            lock (notified) Assert.Equal(new double[] { 30, 60, 90 }, notified);

            await rotation.RotateSteps(-450);
            // 450 steps back from 90 degrees is 45 degrees, at 10 steps per degree.
            Assert.Equal(45, await feedback.GetCurrentDegrees());
            // Notifications count each rotation's own steps, up whichever way it turns.
            lock (notified) Assert.Equal(new double[] { 30, 60, 90, 30, 45 }, notified);
            // Accumulated steps add each move's size whatever its direction: 2 from Initialize +
            // 900 + 450 = 1352.
            Assert.Equal(1352ul, await Get<IAccumulatedStepsCountProvider>().GetAccumulatedStepsCount());
            await Get<IAccumulatedStepsCountProvider>().ResetAccumulatedStepsCount();
            Assert.Equal(0ul, await Get<IAccumulatedStepsCountProvider>().GetAccumulatedStepsCount());
        }

        [Fact]
        public async Task InfiniteRotationRunsUntilCancelled()
        {
            await Connect();
            using var command = await Get<IRotationProvider>().StartRotateInfiniteCommand(false);
            // Waiting for the Processing state plus 100 ms ensures the table is moving before it
            // is queried.
            await command.WaitEnterProcessingStateAsync();
            await Task.Delay(100);
            Assert.True(await Get<IExtendedRotationProvider>().GetIsRotating());

            await Get<IRotationProvider>().CancelRotation();
            await command.WaitFinishAsync();
            Assert.Equal(TurntableCommandStatus.Canceled, command.Status);
            Assert.False(await Get<IExtendedRotationProvider>().GetIsRotating());
            // The final check expects the position to be below zero after an infinite rotation
            // started with false.
            Assert.True(await Get<IRotationFeedbackProvider>().GetCurrentDegrees() < 0);
        }

        [Fact]
        public async Task SpeedsAccelerationAndEngineLockReachTheDevice()
        {
            await Connect();
            await Get<IRotationProvider>().SetTargetSpeed(90);
            await Get<IExtendedRotationProvider>().SetInitialSpeed(45);
            await Get<IAccelerationControlProvider>().SetAcceleration(360);
            await Get<IEngineLockControlProvider>().SetEngineEnabled(true);

            // Each value reaches the device multiplied by 10 steps per degree.
            Assert.Equal((900, 450, 3600, true), (_device.TargetSpeed, _device.InitialSpeed, _device.Acceleration, _device.EngineEnabled));
            // The device's maximum speed is reported in degrees, and the initial speed set above
            // reads back as 45.
            Assert.Equal(1440, await Get<IRotationProvider>().GetMaxAllowedSpeed());
            Assert.Equal(45, await Get<IRotationProvider>().GetInitialSpeed());
        }

        [Fact]
        public async Task ManualModeTurnsAtTheSetSpeedAndRefusesCommandedMoves()
        {
            // Runs over the serial transport so that this path is covered too.
            await Connect(serial: true);
            var manual = Get<IManualRotationProvider>();
            await manual.SetManualRotationModeEnabled(true);
            await manual.SetSpeedManually(180);
            await Task.Delay(200);
            Assert.True(await manual.GetManualRotationModeEnabled());
            // At 180 degrees per second, 200 ms would give about 36 degrees; the test asks only
            // for more than 10.
            Assert.True(await Get<IRotationFeedbackProvider>().GetCurrentDegrees() > 10);

            // The device answers Failed; the command surfaces it as a failed operation.
            await Assert.ThrowsAsync<TurntableOperationFailedException>(() => Get<IRotationProvider>().RotateSteps(100));
            // A refused command fails only that command; the connection and the API stay usable.
            Assert.False(_api.IsDisposed);

            await manual.SetManualRotationModeEnabled(false);
            Assert.False(await Get<IExtendedRotationProvider>().GetIsRotating());
        }

        [Fact]
        public async Task EmbeddedPhotoShootingTurnsThroughThePhotoPositions()
        {
            await Connect();
            var shooting = Get<IEmbeddedPhotoShootingProvider>();
            await Get<IRotationProvider>().RotateDegrees(10);
            await shooting.SetPhotoShootingStartAngle(45);
            await shooting.SetPhotoShootingDegreesPerPhoto(90);

            // ShootPhotos returns the steps it will travel: from 10 to 45 degrees is 350 steps,
            // then three gaps of 90 degrees are 3 × 900.
            Assert.Equal(350 + 3 * 900, await shooting.ShootPhotos(4));
            Assert.True(await shooting.GetIsShootingPhotos());
            // Polls for up to 50 × 100 ms = 5 s until shooting ends.
            for (int i = 0; i < 50 && await shooting.GetIsShootingPhotos(); i++) await Task.Delay(100);

            Assert.Equal(4, _device.PhotosShot);
            // The last photo position is 45 + 3 × 90 = 315 degrees.
            Assert.Equal(315, await Get<IRotationFeedbackProvider>().GetCurrentDegrees());
        }

        [Fact]
        public async Task LampBrightnessIsSetPerLampAndForAll()
        {
            await Connect();
            var lights = Get<ILightControlProvider>();
            // Lamps are numbered from 0, so the valid indexes are 0 to 3.
            Assert.Equal(4, await lights.GetLampsCount());

            await lights.SetLampBrightness(2, 200);
            Assert.Equal(new byte[] { 0, 0, 200, 0 }, _device.Lamps);
            Assert.Equal(200, await lights.GetLampBrightness(2));

            await lights.SetCommonBrightness(50);
            Assert.All(_device.Lamps, b => Assert.Equal(50, b));
            // Index 4 is past the last lamp; the device's failure surfaces as the exception.
            await Assert.ThrowsAsync<TurntableOperationFailedException>(() => lights.GetLampBrightness(4));
        }

        [Fact]
        public async Task Esp8266CommandsArePassedThrough()
        {
            await Connect();
            var wiFi = Get<IWiFiSettingsProvider>();
            await wiFi.SetCustomEsp8266CommandsDelay(50);
            await wiFi.ExecuteCustomEsp8266CommandAppendNewline("AT+CWMODE=1");
            await wiFi.ExecuteCustomEsp8266Command("AT+RST");

            Assert.Equal(50, _device.Esp8266CommandsDelay);
            // The appending variant adds CR LF, while the plain variant sends the text as it is.
            Assert.Equal(new[] { "AT+CWMODE=1\r\n", "AT+RST" }, _device.Esp8266Received);
        }
    }
}
