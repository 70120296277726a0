/*
 * Exercises RD300TurntableApi over Modbus TCP against an RD300ModbusDevice, reading and setting
 * the device's registers directly through its indexer. ConnectAsync has to run first in each test:
 * it opens the TCP connection, builds the API on a command runner and listener, initializes it and
 * stores it, and both the Rotation shortcut and Dispose use that stored API. The tests cover
 * initialization, rotation and cancel, speed writes, the two lasers, and a write the device
 * refuses that surfaces as a command failure.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NModbus;
using RD300Device;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.RD300
{
    /// <summary>
    /// RD300TurntableApi against the stand-in device, created as DeviceDiscovery creates it, with its endpoint
    /// (RD300EndPoint) pointed at 127.0.0.1 and the stand-in's port.
    /// </summary>
    public sealed class RD300TurntableApiTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test talks to its own device on its
        /// own port.
        /// </summary>
        private readonly RD300ModbusDevice _device = new RD300ModbusDevice();
        private RD300TurntableApi _api;

        /// <summary>
        /// The 5-second socket timeouts and five transport retries bound each Modbus exchange, and
        /// Initialize gets the shared 10-second limit, so a hang fails the test instead of blocking
        /// it.
        /// </summary>
        private async Task<RD300TurntableApi> ConnectAsync()
        {
            var tcpClient = new TcpClient { SendTimeout = 5000, ReceiveTimeout = 5000 };
            tcpClient.Connect(new IPEndPoint(IPAddress.Loopback, _device.Port));
            var master = new ModbusFactory().CreateMaster(tcpClient);
            master.Transport.Retries = 5;
            _api = new RD300TurntableApi(new ModbusCommandRunner(new ModbusListener(master)));
            await _api.Initialize().WaitAsync(Timeout);
            return _api;
        }

        /// <summary>
        /// Reads the component from the API that ConnectAsync stored; used before ConnectAsync, it
        /// throws because _api is still null.
        /// </summary>
        private IRotationProvider Rotation => _api.GetComponent<IRotationProvider>();

        /// <summary>
        /// The API is disposed before the device it talks to, and the null check covers a test that
        /// fails before ConnectAsync stores the API.
        /// </summary>
        public void Dispose()
        {
            _api?.Dispose();
            _device.Dispose();
        }

        [Fact]
        public async Task InitializeReportsVersionAndConnectionAndCancelsARunningRotation()
        {
            // The device is still turning from an earlier session.
            _device[8] = 40000;
            _device[10] = 1;
            _device[11] = 1;
            // The pause comes before the connection, so Initialize meets the register state set
            // just above.
            await Task.Delay(100);

            await ConnectAsync();

            var versionInfo = await _api.GetComponent<IVersionInfoProvider>().GetVersionInfo();
            Assert.Equal("RD300v3", versionInfo.FirmwareVersion);
            Assert.Equal(TurntableModel.RD300, versionInfo.Model);
            // Only the ending is checked: the loopback address and the device's port.
            Assert.EndsWith($"127.0.0.1:{_device.Port}", _api.ConnectionInfo);
            // After Initialize, registers 12 and 13 must read zero, the same check the cancel test
            // makes once a rotation has stopped.
            Assert.Equal(0, _device[12]);
            Assert.Equal(0, _device[13]);
        }

        [Fact]
        public async Task RotateDegreesReachesTheTargetAndStops()
        {
            await ConnectAsync();

            await Rotation.SetTargetSpeed(360).WaitAsync(Timeout);
            await Rotation.RotateDegrees(90).WaitAsync(Timeout);
            // Turning 90 degrees ends at step 100, and turning -45 then goes back to 50, so a
            // negative angle turns the other way by the same scale.
            Assert.Equal(100u, _device.CurrentSteps);
            Assert.False(await _api.GetComponent<IExtendedRotationProvider>().GetIsRotating());

            await Rotation.RotateDegrees(-45).WaitAsync(Timeout);
            Assert.Equal(50u, _device.CurrentSteps);
            Assert.Equal(0, _device[12]);
        }

        [Fact]
        public async Task CancelStopsARotationAndFailsWhenIdle()
        {
            await ConnectAsync();

            // 3600 degrees at 100 steps per 90 degrees is 4000 steps, long enough for the table to
            // still be turning when the speed write and the cancel arrive.
            using var rotate = await Rotation.StartRotateDegreesCommand(3600);
            await rotate.WaitEnterProcessingStateAsync().WaitAsync(Timeout);
            // A speed change while turning is refused.
            await Assert.ThrowsAsync<TurntableOperationFailedException>(() => Rotation.SetTargetSpeed(90).WaitAsync(Timeout));

            await Task.Delay(100);
            await Rotation.CancelRotation().WaitAsync(Timeout);
            await rotate.WaitFinishAsync().WaitAsync(Timeout);
            Assert.Equal(TurntableCommandStatus.Canceled, rotate.Status);
            // A count from 1 to 3999 shows that the turn had started and stopped short of its
            // 4000-step goal.
            Assert.InRange(_device.CurrentSteps, 1u, 3999u);
            Assert.Equal(0, _device[12]);
            Assert.Equal(0, _device[13]);

            // With nothing turning, a second cancel is expected to fail rather than pass silently.
            await Assert.ThrowsAsync<TurntableOperationFailedException>(() => Rotation.CancelRotation().WaitAsync(Timeout));
        }

        [Fact]
        public async Task SpeedWritesLandInTheirRegisters()
        {
            await ConnectAsync();

            await Rotation.SetTargetSpeed(180).WaitAsync(Timeout);
            await _api.GetComponent<IExtendedRotationProvider>().SetInitialSpeed(90).WaitAsync(Timeout);

            // A target speed of 180 is expected as 4800 and an initial speed of 90 as 2400, the
            // same ratio for both; the initial speed reads back as 90.
            Assert.Equal(4800, _device[6]);
            Assert.Equal(2400, _device[3]);
            Assert.Equal(100, _device[7]);
            Assert.Equal(90, await Rotation.GetInitialSpeed().WaitAsync(Timeout));
        }

        [Fact]
        public async Task LasersSwitchIndependentlyAndReadBack()
        {
            await ConnectAsync();
            var lasers = _api.GetComponent<ILaserControlProvider>();

            await lasers.SetFirstLaserEnabled(true).WaitAsync(Timeout);
            await lasers.SetSecondLaserEnabled(true).WaitAsync(Timeout);
            await lasers.SetFirstLaserEnabled(false).WaitAsync(Timeout);

            // After first on, second on, first off, register 14 holds only the second laser's bit,
            // 0x0100, and each getter reads its own laser.
            Assert.Equal(0x0100, _device[14]);
            Assert.False(await lasers.IsFirstLaserEnabled());
            Assert.True(await lasers.IsSecondLaserEnabled());
        }

        [Fact]
        public async Task ModbusExceptionReplySurfacesAsCommandFailure()
        {
            await ConnectAsync();

            // 720 degrees per second is above the device's max allowed speed: it answers with an
            // illegal-data-value exception.
            await Assert.ThrowsAsync<TurntableOperationFailedException>(() => Rotation.SetTargetSpeed(720).WaitAsync(Timeout));
            // The refused write leaves register 6 as it was, and the API stays usable rather than
            // disposing itself after the exception reply.
            Assert.Equal(4800, _device[6]);
            Assert.False(_api.IsDisposed);
        }
    }
}
