/*
 * Contract exposing a live camera collection, a save-media setting and reload calls for vendor SDK
 * backends.
 */
using DynamicData;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.CameraControl.Services.Interfaces
{
    public interface ICameraManagerService
    {
        /// <summary>
        /// Each controller is its own key in the cache.
        /// </summary>
        IObservableCache<CameraController, CameraController> Cameras { get; }
        CameraSaveMedia SaveMedia { get; set; }

        bool IsUsingLegacyCanonWrapper { get; set; }

        void ReloadEdsdk(string edsdkVersion);
        void ReloadNikon();
    }
}
