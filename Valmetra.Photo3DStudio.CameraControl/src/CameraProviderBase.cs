using System;
using System.IO;
using System.Runtime.InteropServices;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl
{
    using Common;
    using Models;

    // Shared code for all camera provider wrappers that load native dll libraries
    public abstract class CameraProviderBase : IDisposable
    {
        private readonly string _dllDirectory;
        private readonly string _dllName;
        private readonly IntPtr _nativeLibraryHandle;

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        public void Dispose()
        {
            Dispose(disposing: true);
            // Unloading happens only here, never in a finalizer.
            GC.SuppressFinalize(this);

            // Ensure that all references have been Release()'d
            do
            {
                Log.Information(
                    "Calling FreeLibrary for module {DllName} at {DllDirectory}",
                    _dllName,
                    _dllDirectory
                );
            }
            while (_nativeLibraryHandle != IntPtr.Zero && FreeLibrary(_nativeLibraryHandle));

            Log.Information("Disposed camera provider {CameraProviderBase}", this);
        }

        // Subclasses that require managed or even unsafe scope cleanup can override this method, and trigger the base class disposal code above
        protected virtual void Dispose(bool disposing) { }

        protected CameraProviderBase(string dllDirectory, string dllName)
        {
            _dllDirectory = dllDirectory;
            _dllName = dllName;

            Log.Information(
                "Loading native library {DllName} from directory {DllDirectory}",
                dllName,
                dllDirectory
            );

            // This ensures that the dll is loaded from the same dir as the module if it requires additional dependencies to be loaded
            string prevDir = Directory.GetCurrentDirectory();
            // The working directory is process-wide, so other threads resolving relative paths
            // during this window see the SDK folder instead.
            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _dllDirectory));

            // A failed load is not checked here; the handle is then zero and nothing is freed on
            // disposal. kernel32 is Windows' own: elsewhere nothing is loaded (the SDK stand-ins
            // under stubs/ are managed code).
            _nativeLibraryHandle = OperatingSystem.IsWindows() ? LoadLibrary(_dllName) : IntPtr.Zero;

            // Not restored if SetCurrentDirectory or LoadLibrary throws.
            Directory.SetCurrentDirectory(prevDir);
        }

        public abstract void StartMonitoringDevices();

        public event TypedEventHandler<CameraProviderBase, CameraController> CameraAdded;

        /// <summary>
        /// Raised on the subclass's thread; handlers must cope with that.
        /// </summary>
        protected void OnCameraAdded(CameraController args) => CameraAdded?.Invoke(this, args);
    }
}
