/*
 * Live view as an observable stream of frames, with calls to start and stop it and a flag telling
 * whether it is on.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public interface ILiveViewProvider : ICameraApiComponent
    {
        IObservable<CameraImage> LiveViewUpdated { get; }

        bool IsLiveViewEnabled { get; }

        Task StartLiveView();
        Task StopLiveView();
    }
}
