/*
 * Drives StandardCraneApi over a serial link to a StandInCrane, and FakeCraneApi directly, through
 * their ICraneInfoProvider and ICraneMovementProvider components. ConnectAsync opens the port,
 * stacks transport, command runner and API, and runs Initialize before any test uses the API.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using Stubs.Crane;
using Valmetra.Photo3DStudio.CraneControl.Extensions;
using Valmetra.Photo3DStudio.CraneControl.FakeImplementation;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.StandardCrane;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;
using Xunit;

namespace Photo3DStudio.Tests.Crane
{
    public class CraneTests
    {
        /// <summary>Joined as DeviceDiscovery's crane search joins it, on the stand-in's pseudo-terminal.</summary>
        private static async Task<StandardCraneApi> ConnectAsync(StandInCrane crane)
        {
            var serialPort = new SerialPort(crane.PortName) { WriteTimeout = 500, BaudRate = 9600 };
            serialPort.Open();
            var api = new StandardCraneApi(new StandardCraneCommandRunner(new LegacyLantelinSerialMessagesTransport(serialPort)));
            await api.Initialize();
            return api;
        }

        [Fact]
        public async Task StandardCraneReadsItsLimitsAndPositionAndMovesToAnAngle()
        {
            using var crane = new StandInCrane(1000, 9000);
            using var api = await ConnectAsync(crane);

            var info = await api.GetComponent<ICraneInfoProvider>().GetCraneInfo();
            Assert.Equal((1000, 9000), (info.MinPosition, info.MaxPosition));

            var movement = api.GetComponent<ICraneMovementProvider>();
            // The arm reads 0 degrees before any move. After moving to 45, the position is 5000,
            // halfway between the limits 1000 and 9000, which is the spot for 45 of 90 degrees.
            Assert.Equal(0, await movement.GetArmPositionDegrees());
            await movement.MoveToAngle(45);
            Assert.Equal(5000, crane.Position);
            Assert.Equal(45, await movement.GetArmPositionDegrees());

            // One unit past MaxPosition and one degree past 90 are refused when the command is
            // started, and the API stays usable afterwards.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => movement.StartMoveToPositionCommand(info.MaxPosition + 1));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => movement.StartMoveToAngleCommand(91));
            Assert.False(api.IsDisposed);
        }

        [Fact]
        public async Task CancelStopsTheArmAndFailsTheMove()
        {
            // At 3000 units per second, the full move from 0 to 9000 takes about 3 s. After 300 ms
            // the arm is near 900 units, about 9 degrees, well inside the range 1 to 89.
            using var crane = new StandInCrane(0, 9000, unitsPerSecond: 3000);
            using var api = await ConnectAsync(crane);
            var movement = api.GetComponent<ICraneMovementProvider>();

            var move = await movement.StartMoveToAngleCommand(90);
            await Task.Delay(300);
            await movement.CancelMovement();

            await Assert.ThrowsAsync<TurntableOperationFailedException>(() => move.WaitFinishAsync());
            var degrees = await movement.GetArmPositionDegrees();
            Assert.InRange(degrees, 1, 89);
            await Task.Delay(200);
            // An unchanged reading 200 ms later shows that the arm really stopped, not just that
            // the move command failed.
            Assert.Equal(degrees, await movement.GetArmPositionDegrees());
        }

        [Fact]
        public async Task FakeCraneMovesAndReportsItsPosition()
        {
            using var api = new FakeCraneApi();
            await api.Initialize();
            var movement = api.GetComponent<ICraneMovementProvider>();

            Assert.Equal(0, await movement.GetArmPositionDegrees());
            await movement.MoveToAngle(30);
            Assert.Equal(30, await movement.GetArmPositionDegrees());
        }
    }
}
