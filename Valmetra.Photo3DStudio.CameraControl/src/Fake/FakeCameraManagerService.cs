/*
 * Stands in for a camera manager. It builds controllers on top of FakeCameraApi and keeps them in
 * a reactive cache whose key is the controller itself. Any change to that cache makes the command
 * manager re-evaluate its commands. A controller removes itself from the cache when it raises
 * Disposed.
 */
using System;
using System.Threading.Tasks;
using DynamicData;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Common;
using Catel.MVVM;

namespace Valmetra.Photo3DStudio.CameraControl.Fake
{
    public class FakeCameraManagerService : ICameraManagerService
    {
        private readonly SourceCache<CameraController, CameraController> _cameras;

        public FakeCameraManagerService(ICommandManager commandManager)
        {
            // The controller instance is its own key, so the RemoveKey call in AddCamera passes
            // the same object that AddOrUpdate stored.
            _cameras = new SourceCache<CameraController, CameraController>(c => c);

            // Every change the cache reports, whether an add or a removal, triggers
            // InvalidateCommands.
            _cameras.Connect().Subscribe(_ => commandManager.InvalidateCommands());
        }

        public IObservableCache<CameraController, CameraController> Cameras => _cameras;
        public CameraSaveMedia SaveMedia { get; set; }
        
        public bool IsUsingLegacyCanonWrapper { get; set; }

        public void ReloadEdsdk(string edsdkVersion)
        {
            Serilog.Log.Information("Reloaded fake SDK using EDSDK {Version}", edsdkVersion);
            // Blocks on each AddCamera in turn, adding cameras named "FakeCam 0" through "FakeCam
            // 3". The version argument is only logged.
            for (int i = 0; i < 4; i++)
                AddCamera($"FakeCam {i}").GetAwaiter().GetResult();
        }

        public async Task AddCamera(string name)
        {
            FakeCameraApi fakeApi = new FakeCameraApi(name);
            // The API must finish initializing before it is wrapped in a controller and exposed
            // through the cache.
            await fakeApi.Initialize().ConfigureAwait(false);

            CameraController fakeController = new CameraController(fakeApi);

            // SaveMedia is copied at creation time, so later changes to the manager's SaveMedia do
            // not reach cameras that already exist.
            fakeController.CameraApi.GetComponent<IPhotoShootingProvider>().SaveMedia = SaveMedia;

            _cameras.AddOrUpdate(fakeController);

            // Registered after AddOrUpdate, so disposing the controller removes an entry that is
            // already present.
            fakeController.Disposed += _ =>
            {
                _cameras.RemoveKey(fakeController);
            };
        }
        public void ReloadNikon()
        {

        }

        public void Dispose()
        {
        }
    }
}
