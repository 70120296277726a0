/*
 * Discovers Nikon cameras by loading a NikonManager for each .md3 module in Resources\NikonLibs.
 * It turns each added device into an initialized CameraController and announces it through
 * CameraAdded. Controllers are kept in a concurrent dictionary keyed by the device Id string,
 * which the removal handler uses to find and dispose them. Only one camera is accepted at a time,
 * and Dispose shuts the managers down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Nikon;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon
{
    public class NikonCameraProvider : IDisposable
    {
        private readonly ConcurrentDictionary<string, CameraController> _cameras;
        private readonly IReadOnlyCollection<NikonManager> _managers;

        public NikonCameraProvider()
        {
            _cameras = new ConcurrentDictionary<string, CameraController>();
            // The process-wide current directory is switched to the module folder while the
            // managers are created, because each NikonManager receives only a bare file name. It
            // is restored afterwards.
            var previousDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\NikonLibs"));
            var dirInfo = new DirectoryInfo(Directory.GetCurrentDirectory());
            var managers = new List<NikonManager>();
            foreach (var file in dirInfo.EnumerateFiles("*.md3"))
            {
                // A module that fails to load is logged and skipped, so the remaining modules
                // still get managers.
                try
                {
                    Log.Information("Loading Nikon manager for native library {Md3Name}", file.Name);
                    var manager = new NikonManager(file.Name);
                    manager.DeviceAdded += NikonManagerOnDeviceAdded;
                    manager.DeviceRemoved += NikonManagerOnDeviceRemoved;
                    managers.Add(manager);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Error while loading nikon manager for module {Md3File}", file);
                }
            }

            _managers = managers;
            Directory.SetCurrentDirectory(previousDirectory);
        }

        public event TypedEventHandler<NikonCameraProvider,CameraController> CameraAdded;

        /// <summary>
        /// True only while a removed camera's controller is being looked up and disposed.
        /// </summary>
        public bool IsDisposingCamera { get; private set; }


        public void Dispose()
        {
            foreach (var nikonManager in _managers)
            {
                // Each manager is shut down in its own try block, so a failure is logged and the
                // remaining managers are still shut down.
                try
                {
                    nikonManager.Shutdown();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while shutting down NikonManager {Manager}", nikonManager.Name);
                }
            }
        }

        private void NikonManagerOnDeviceAdded(NikonManager sender, NikonDevice device)
        {
            Log.Information("Detected new Nikon camera {Id} {Name}",device.Id,device.Name);
            var api = new NikonCameraApi(device);
            // Blocks the manager's event thread until initialization completes, so the controller
            // is built only from a fully initialized API.
            api.Initialize().ConfigureAwait(false).GetAwaiter().GetResult();
            // The count is checked only after initialization, so a second camera is fully
            // initialized before it is rejected and disposed.
            if (_cameras.Count != 0)
            { 
                // Temporary limitation - no manager is currently compatible with managing multiple cameras at a time
                api.Dispose();
                // The exception propagates to the code raising DeviceAdded, and no controller is
                // created or announced.
                throw new InvalidOperationException("Multiple cameras are not supported currently");
            }
            var controller = new CameraController(api);
            // The key is CameraIdentifier, the device Id as a string, which matches the key used
            // on removal; a duplicate key throws.
            if (!_cameras.TryAdd(controller.CameraApi.CameraIdentifier, controller))
            {
                throw new InvalidOperationException($"Can't add nikon camera with id {controller.CameraApi.CameraIdentifier}");
            }

            // Subscribers receive the controller only after it is stored, so a later removal event
            // can find it.
            CameraAdded?.Invoke(this, controller);

            Log.Information("Initialized Camera API {CameraName} {ID}", api.CameraName,
                api.CameraIdentifier);
        }

        private void NikonManagerOnDeviceRemoved(NikonManager sender, NikonDevice device)
        {
            IsDisposingCamera = true;
            // When no controller is stored for the Id, for example for a rejected second camera,
            // the flag is reset and nothing is disposed.
            _cameras.TryRemove(device.Id.ToString(), out var controller);
            if (controller == null)
            {
                Log.Warning("Received DeviceRemoved event from Nikon API, but can't find camera controller");
                IsDisposingCamera = false;
                return;
            }
            controller.Dispose();
            IsDisposingCamera = false;
        }
    }
}
