/*
 * Contract exposing a DynamicData cache of the current live view images, keyed by their camera
 * controller.
 */
using DynamicData;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface ILiveViewAggregatorService
    {
        IObservableCache<LiveViewImageInfo, CameraController> ActiveLiveViewImages { get; }
    }
}
