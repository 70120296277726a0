/*
 * Wraps the Canon EDSDK's process-wide calls and runs each on one dispatcher thread.
 * InitializeAsync starts the SDK and is meant to complete before any other call.
 * GetCameraPointerList reads the camera references from a temporary SDK list. CreateCameraApi
 * passes each reference, together with this same dispatcher, to a per-camera API. Dispose ends the
 * SDK on the dispatcher, logging instead of throwing, and only then disposes the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.Helpers;
using StandaloneDispatcher;
using StandaloneDispatcher.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper
{
    /// <summary>
    /// The SDK as a whole: starts and ends it, lists the attached cameras and wraps each one in a
    /// CanonCameraLowLevelApi. Every SDK call, the cameras' included, runs on the one thread of the
    /// dispatcher made here.
    /// </summary>
    public class CanonLowLevelApi : IDisposable
    {
        /// <summary>
        /// Created along with the API and handed to every camera API made by CreateCameraApi, so
        /// camera calls queue on the same thread as the SDK calls.
        /// </summary>
        private readonly IDispatcher _dispatcher = new Dispatcher();

        public Task InitializeAsync()
        {
            return _dispatcher.InvokeAsync(() =>
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsInitializeSDK(), nameof(InitializeAsync)));
        }

        public Task<IEnumerable<IntPtr>> GetCameraPointerList()
        {
            return _dispatcher.InvokeAsync<IEnumerable<IntPtr>>(() =>
            {
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsGetCameraList(out IntPtr cameraList), nameof(GetCameraPointerList));
                // The try starts only after the list is obtained, so the finally releases a list
                // that really exists.
                try
                {
                    ReturnValueHandler.CheckReturnValue(CanonNative.EdsGetChildCount(cameraList, out int count), nameof(GetCameraPointerList));
                    var cameras = new List<IntPtr>();
                    for (int i = 0; i < count; i++)
                    {
                        ReturnValueHandler.CheckReturnValue(CanonNative.EdsGetChildAtIndex(cameraList, i, out IntPtr camera), nameof(GetCameraPointerList));
                        cameras.Add(camera);
                    }

                    return cameras;
                }
                finally
                {
                    // Releases the list container whether the loop finished or a check failed; the
                    // camera pointers taken from it are returned to the caller.
                    CanonNative.EdsRelease(cameraList);
                }
            });
        }

        public CanonCameraLowLevelApi CreateCameraApi(IntPtr cameraPtr)
        {
            return new CanonCameraLowLevelApi(_dispatcher, cameraPtr);
        }

        public void Dispose()
        {
            // GetResult blocks Dispose until the SDK has terminated. The dispatcher is disposed
            // last because the termination itself runs on it, and it is disposed only if its
            // concrete type implements IDisposable.
            _dispatcher.InvokeAsync(() => ReturnValueHandler.CheckReturnValueLogErrors(CanonNative.EdsTerminateSDK))
                .GetAwaiter().GetResult();
            (_dispatcher as IDisposable)?.Dispose();
        }
    }
}
