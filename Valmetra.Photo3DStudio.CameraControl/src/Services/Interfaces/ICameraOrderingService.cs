/*
 * Contract for assigning each camera an ordering id and notifying subscribers when the ordering
 * changes.
 */
using System;
using OneOf.Types;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Services.Interfaces
{
    public interface ICameraOrderingService
    {
        /// <summary>
        /// Signal only: None carries no data.
        /// </summary>
        IObservable<None> OrderingChanged { get; }

        int GetOrderingId(ICameraApi camera);
        void ChangeOrderingId(ICameraApi camera, int newOrderingId);

        int[] AvailableOrderingIds { get; }
    }
}
