/*
 * Checks how the devices manager service finds turntables: by a UDP announcement from a
 * LantelinTurntable listening on TCP, at a fixed RD300 end point, and through the fake service.
 * Each test subscribes NextTurntable before its search starts. NextTurntable completes on the
 * first TurntableApiChanged whose TurnTableApi is set or cleared as asked.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RD300Device;
using Stubs;
using Valmetra.Photo3DStudio.CraneControl.FakeImplementation;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services;
using Valmetra.Photo3DStudio.TurntableControl.FakeImplementation;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin;
using Valmetra.Photo3DStudio.TurntableControl.RD300;
using Xunit;

namespace Photo3DStudio.Tests.Discovery
{
    public class DeviceDiscoveryTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        private static Task<ITurntableApi> NextTurntable(ValmetraDevicesManagerService service, bool connected)
        {
            var changed = new TaskCompletionSource<ITurntableApi>(TaskCreationOptions.RunContinuationsAsynchronously);
            service.TurntableApiChanged += sender =>
            {
                // Comparing nullness lets one helper wait for either a connection or a loss.
                // TrySetResult ignores later events, and when connected is false the result is
                // null.
                if ((sender.TurnTableApi != null) == connected)
                    changed.TrySetResult(sender.TurnTableApi);
            };
            return changed.Task;
        }

        [Fact]
        public async Task WiFiAnnouncementConnectsTheTurntableThatSentIt()
        {
            using var device = new LantelinTurntable();
            device.ListenTcp(4242);
            using var service = new ValmetraDevicesManagerService { DevicesDiscoveryInterval = TimeSpan.FromMilliseconds(100) };
            var connected = NextTurntable(service, true);
            service.StartMonitoringDevices();

            using var udpClient = new UdpClient();
            var announcement = Encoding.ASCII.GetBytes("ValmetraWiFiTurntable");
            // UDP keeps nothing for a listener that is not yet bound, so the announcement is
            // resent up to 50 times, 200 ms apart (about 10 s), until the connection is seen.
            for (var i = 0; i < 50 && !connected.IsCompleted; i++)
            {
                udpClient.Send(announcement, announcement.Length, new IPEndPoint(IPAddress.Loopback, 4242));
                await Task.WhenAny(connected, Task.Delay(200));
            }

            var api = await connected.WaitAsync(Timeout);
            Assert.IsType<LantelinApi>(api);
            Assert.Same(api, service.TurnTableApi);
        }

        [Fact]
        public async Task RD300AtItsEndPointConnectsAndLosingItClearsTheTurntable()
        {
            var device = new RD300ModbusDevice();
            using var service = new ValmetraDevicesManagerService { RD300EndPoint = new IPEndPoint(IPAddress.Loopback, device.Port) };

            await service.SearchForTurnTablesAsync().WaitAsync(Timeout);
            var api = Assert.IsType<RD300TurntableApi>(service.TurnTableApi);

            // Subscribed before the device is disposed, so the clearing event cannot be missed.
            var lost = NextTurntable(service, false);
            device.Dispose();
            await lost.WaitAsync(Timeout);
            Assert.Null(service.TurnTableApi);
            // Losing the device both clears TurnTableApi and disposes the API that was in use.
            Assert.True(api.IsDisposed);
        }

        [Fact]
        public async Task FakeServiceHandsOutTheFakeTurntableAndCrane()
        {
            using var service = new ValmetraFakeDevicesManagerService { DevicesDiscoveryInterval = TimeSpan.Zero };

            await service.SearchForTurnTablesAsync();
            await service.SearchForCranesAsync();

            Assert.IsType<FakeTurntableApi>(service.TurnTableApi);
            Assert.IsType<FakeCraneApi>(service.CraneApi);
        }
    }
}
