// Test helpers: on top of ProgramHost, the device, camera and shooting services registered as
// ApplicationInitializationService.RegisterServices registers them, with the Lantelin stand-in
// turntable (and a crane) behind a minimal devices manager, and the program's fake cameras.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.Services;
using Stubs;
using Valmetra.Photo3DStudio.CameraControl.Fake;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.BackgroundProcesses;
using Valmetra.Photo3DStudio.Services.Export;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin;
using Xunit;

namespace Photo3DStudio.Tests.Shooting
{
    /// <summary>
    /// A studio is created only through StartAsync. Dispose closes the project, disposes the fake
    /// cameras, the device APIs and the table, and then registers ProgramHost's message recorder
    /// again.
    /// </summary>
    internal sealed class Studio : IDisposable
    {
        public LantelinTurntable Table { get; } = new LantelinTurntable();
        public Devices Devices { get; } = new Devices();
        public ProgramHost.RecordingMessageService Messages { get; } = new ProgramHost.RecordingMessageService();
        /// <summary>
        /// These stay null! until StartAsync sets them, so a studio built any other way has no
        /// cameras or project.
        /// </summary>
        public ICameraManagerService Cameras { get; private set; } = null!;
        public Project Project { get; private set; } = null!;
        public PhotoSet PhotoSet => (PhotoSet)Project.ProjectContent;

        /// <summary>
        /// One camera by default. A given cameraManager is registered instead of the fake manager,
        /// but the fake manager is still created and still gets the cameras added.
        /// </summary>
        public static async Task<Studio> StartAsync(int cameras = 1, ICraneApi? crane = null, ICameraManagerService? cameraManager = null)
        {
            var studio = new Studio();
            var locator = ServiceLocator.Default;
            // Resolving through ProgramHost runs its static constructor first, so its
            // registrations cannot later overwrite the ones made below.
            ProgramHost.Resolve<IMessageService>();
            // Replaces the shared recorder until Dispose, so each studio records only its own
            // messages.
            locator.RegisterInstance<IMessageService>(studio.Messages);
            locator.RegisterInstance<IValmetraDevicesManagerService>(studio.Devices);
            var fakeCameras = locator.ResolveType<ITypeFactory>().CreateInstanceWithParametersAndAutoCompletion<FakeCameraManagerService>();
            // The assignment expression has the type ICameraManagerService, so the instance is
            // registered under that interface.
            locator.RegisterInstance(studio.Cameras = cameraManager ?? fakeCameras);
            locator.RegisterType<ITurntableControlStateManager, TurntableControlStateManager>();
            locator.RegisterType<ILightsControlService, LightsControlService>();
            locator.RegisterType<ICraneControlStateManager, CraneControlStateManager>();
            locator.RegisterType<ICameraOrderingService, CameraOrderingService>();
            locator.RegisterType<IRibbonBackstageControlService, RibbonBackstageControlService>();
            locator.RegisterType<IExportBackgroundProcessFactoryService, ExportBackgroundProcessFactoryService>();
            locator.RegisterType<IExportBackgroundProcessRunnerService, ExportBackgroundProcessRunnerService>();
            locator.RegisterType<IProductCodeProviderService, ProductCodeProviderService>();
            locator.RegisterType<PhotoShootingBackgroundProcess.Factory>();
            locator.RegisterType<ContinuousPhotoShootingBackgroundProcess.Factory>();
            locator.RegisterType<ReshootFrameBackgroundProcess.Factory>();
            locator.RegisterType<VideoRecordingBackgroundProcess.Factory>();

            // The state managers follow the devices from their connection on, as after start-up.
            locator.ResolveType<ITurntableControlStateManager>();
            // Resolved before ConnectAsync, so they already exist when the API change events are
            // raised.
            locator.ResolveType<ICraneControlStateManager>();
            for (var i = 0; i < cameras; i++)
            {
                // With cameras = 2, the names are "FakeCam 0" and "FakeCam 1".
                await fakeCameras.AddCamera($"FakeCam {i}");
            }

            // With a null crane, only the turntable is connected and CraneApi stays null.
            await studio.Devices.ConnectAsync(studio.Table, crane);
            studio.Project = await ProgramHost.Resolve<IProjectFactoryService>().InitializeNewEmptyPhotoSetProjectAsync();
            return studio;
        }

        public static async Task WaitUntilAsync(Func<bool> condition)
        {
            // Polls every 10 ms up to 500 times, about five seconds, then asserts once more, so a
            // condition that is never met fails the test.
            for (var i = 0; i < 500 && !condition(); i++)
            {
                await Task.Delay(10);
            }

            Assert.True(condition());
        }

        public void Dispose()
        {
            // Blocks on the close because Dispose is synchronous.
            ProgramHost.Resolve<Orc.ProjectManagement.IProjectManager>().CloseAsync(Project).Wait();
            // Only cameras from the fake manager are disposed; a manager passed in by the test is
            // left as it is.
            if (Cameras is FakeCameraManagerService)
            {
                foreach (var camera in Cameras.Cameras.Items)
                {
                    camera.Dispose();
                }
            }

            // The APIs are disposed first, which ends the client side, and then the table.
            Devices.Dispose();
            Table.Dispose();
            // Registering ProgramHost's recorder again keeps later tests from writing into this
            // studio's recorder.
            ServiceLocator.Default.RegisterInstance<IMessageService>(ProgramHost.Messages);
        }
    }

    /// <summary>The devices manager's part: the Lantelin stand-in on 127.0.0.1 and the given crane.</summary>
    internal sealed class Devices : IValmetraDevicesManagerService, IDisposable
    {
        /// <summary>
        /// Raised only from ConnectAsync, after the matching API is set.
        /// </summary>
        public event TypedEventHandler<IValmetraDevicesManagerService>? TurntableApiChanged;
        public event TypedEventHandler<IValmetraDevicesManagerService>? CraneApiChanged;
        public IPEndPoint? RD300EndPoint { get; set; }
        public ITurntableApi? TurnTableApi { get; private set; }
        public ICraneApi? CraneApi { get; private set; }
        public TimeSpan DevicesDiscoveryInterval { get; set; }

        public async Task ConnectAsync(LantelinTurntable table, ICraneApi? crane)
        {
            var tcpClient = new TcpClient();
            // Connects to the port that ListenTcp returns, and then wraps the client in the
            // transport, command runner and API layers.
            tcpClient.Connect("127.0.0.1", table.ListenTcp());
            var api = new LantelinApi(new LantelinCommandRunner(new LantelinNetworkMessagesTransport(tcpClient)));
            // Initialized before it is published, so listeners of TurntableApiChanged receive an
            // API that is ready.
            await api.Initialize();
            TurnTableApi = api;
            TurntableApiChanged?.Invoke(this);
            if (crane != null)
            {
                // The crane is also initialized before CraneApi is set and the event is raised.
                await crane.Initialize();
                CraneApi = crane;
                CraneApiChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Searching does nothing: the only devices are the ones given to ConnectAsync.
        /// </summary>
        public Task SearchForTurnTablesAsync() => Task.CompletedTask;

        public Task SearchForCranesAsync() => Task.CompletedTask;

        public void StartMonitoringDevices()
        {
        }

        public void Dispose()
        {
            // Either API may still be null if it was never connected.
            TurnTableApi?.Dispose();
            CraneApi?.Dispose();
        }
    }
}
