/*
 * Keeps a persistent order of camera identifiers and hands out 1-based ordering ids to the cameras
 * that are currently connected. AllSortedCameraIds is the full remembered order; it is loaded from
 * configuration JSON and grows as new cameras appear. ActiveSortedCameraIds is derived from it by
 * keeping only the identifiers that the camera manager currently lists. Adding a camera, removing
 * one and ChangeOrderingId each rebuild the active view under a lock, then save the full list back
 * to configuration and signal OrderingChanged. Removed cameras stay in the full list, so a camera
 * that reconnects gets back its old relative position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Text.Json;
using DynamicData;
using FluentAssertions;
using OneOf.Types;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.Services
{
    public class CameraOrderingService : ICameraOrderingService
    {
        private static readonly JsonSerializerOptions JsonSerializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// Guards AllSortedCameraIds and the arrays derived from it; saving and notifying happen
        /// after the lock is released.
        /// </summary>
        private readonly object _syncRoot = new();
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
        private readonly ICameraManagerService _cameraManagerService;
        private readonly Subject<None> _orderingChangedSubject;

        /// <summary>Cameras ordering used to distribute integer ids(1, 3, 4, ...)</summary>
        public readonly List<string> AllSortedCameraIds;


        /// <summary>Determines cameras order, index + 1 equals ordering id.</summary>
        public string[] ActiveSortedCameraIds { get; private set; }

        public CameraOrderingService(IApplicationConfigurationProviderService applicationConfigurationProviderService,
            ICameraManagerService cameraManagerService)
        {
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _cameraManagerService = cameraManagerService;
            try
            {
                var savedCameraOrdering = applicationConfigurationProviderService.Configuration.Application.CameraOrdering;
                // A JSON null literal gives null, which becomes an empty list; malformed JSON or a
                // null configuration string throws and is caught below.
                AllSortedCameraIds = JsonSerializer.Deserialize<List<string>>(savedCameraOrdering) ?? new List<string>();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while deserializing camera ordering, falling back to empty configuration");
                AllSortedCameraIds = new List<string>();
            }

            _orderingChangedSubject = new Subject<None>();
            OrderingChanged = _orderingChangedSubject;

            // The active arrays must exist before the subscriptions below, because Connect replays
            // the cameras already present.
            RegenerateSorting();

            // Because of that replay, each camera already listed goes through AddCamera once
            // during construction, which appends unknown identifiers and saves the ordering.
            cameraManagerService.Cameras.Connect().OnItemAdded(c => { AddCamera(c.CameraApi); }).Subscribe();
            cameraManagerService.Cameras.Connect().OnItemRemoved(c => { DeactivateCamera(c.CameraApi); }).Subscribe();
        }

        /// <summary> Recreates internal sorting and available ordering ids using information from <see cref="AllSortedCameraIds"/> and <see cref="_cameraManagerService"/>
        /// </summary>
        private void RegenerateSorting()
        {
            CameraController[] cameras = _cameraManagerService.Cameras.Items.ToArray();
            // Example: with full list [A, B, C] and only C and A connected, the result is [A, C],
            // so A gets ordering id 1 and C gets id 2; the order comes from the full list, not
            // from the camera manager.
            ActiveSortedCameraIds = AllSortedCameraIds.Where(id => cameras.Any(c => c.CameraApi.CameraIdentifier == id)).ToArray();
            // Ordering ids are always the contiguous range 1..N for N active cameras.
            AvailableOrderingIds = Enumerable.Range(1, ActiveSortedCameraIds.Length).ToArray();
        }

        public IObservable<None> OrderingChanged { get; }
        public int[] AvailableOrderingIds { get; private set; }

        public int GetOrderingId(ICameraApi camera)
        {
            lock (_syncRoot)
            {
                // Returns -1 for a camera that is not active, and its 1-based position otherwise.
                int index = Array.IndexOf(ActiveSortedCameraIds, camera.CameraIdentifier);
                if (index == -1)
                {
                    return index;
                }

                return index + 1;
            }
        }

        private void AddCamera(ICameraApi camera)
        {
            lock (_syncRoot)
            {
                // An identifier that is already known keeps its old position; only new identifiers
                // are appended at the end.
                if (!AllSortedCameraIds.Contains(camera.CameraIdentifier))
                {
                    AllSortedCameraIds.Add(camera.CameraIdentifier);
                }

                RegenerateSorting();
            }

            PersistOrderingAndNotifyObservers();
        }

        private void DeactivateCamera(ICameraApi camera)
        {
            lock (_syncRoot)
            {
                // Nothing is removed from the full list, so the identifier keeps its place in case
                // the camera returns; only the active view is rebuilt from the camera manager's
                // current items.
                RegenerateSorting();
            }

            PersistOrderingAndNotifyObservers();
        }

        /// <summary>Changes ordering id for provided camera.
        /// 
        /// If <paramref name="newOrderingId"/> is outside of <see cref="AvailableOrderingIds"/> an <see cref="ArgumentOutOfRangeException"/> is thrown </summary>
        public void ChangeOrderingId(ICameraApi camera, int newOrderingId)
        {
            // This also returns early without throwing when an inactive camera is asked to move to
            // -1.
            if (GetOrderingId(camera) == newOrderingId)
            {
                return;
            }

            // Converts the 1-based id to an index into ActiveSortedCameraIds; the range check runs
            // before the lock is taken.
            newOrderingId--;
            if (newOrderingId < 0 || newOrderingId >= ActiveSortedCameraIds.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(newOrderingId));
            }

            lock (_syncRoot)
            {
                string otherCameraId = ActiveSortedCameraIds[newOrderingId];

                // Swap cameras using same orderings
                int cameraIndex = AllSortedCameraIds.IndexOf(camera.CameraIdentifier);
                int otherCameraIndex = AllSortedCameraIds.IndexOf(otherCameraId);

                // These assertions throw if either identifier is missing from the full list, for
                // example for a camera that was never added.
                cameraIndex.Should().BeGreaterOrEqualTo(0);
                otherCameraIndex.Should().BeGreaterOrEqualTo(0);
                
                // The logged "old" and "new" values are 0-based positions in the full list, not
                // ordering ids.
                Log.Information(
                    "Changing ordering id of camera {CameraId} from {OldOrderingId} to {NewOrderingId}",
                    camera.CameraIdentifier,
                    cameraIndex,
                    otherCameraIndex);

                (AllSortedCameraIds[cameraIndex], AllSortedCameraIds[otherCameraIndex]) = (
                    AllSortedCameraIds[otherCameraIndex], AllSortedCameraIds[cameraIndex]);

                // Swapping entries in the full list also swaps them in the active view. Example:
                // full list [A, B, C, D] with B inactive gives active [A, C, D]. Moving D to id 1
                // swaps A and D, giving [D, B, C, A] and active [D, C, A].
                RegenerateSorting();
            }

            PersistOrderingAndNotifyObservers();
        }

        private void PersistOrderingAndNotifyObservers()
        {
            // The whole list, inactive cameras included, is stored as a JSON string array and
            // saved at once.
            var cameraOrdering = JsonSerializer.Serialize(AllSortedCameraIds, JsonSerializerOptions);
            _applicationConfigurationProviderService.Configuration.Application.CameraOrdering= cameraOrdering;
            _applicationConfigurationProviderService.SaveChanges();

            // Subscribers receive only a signal; they read new ids through GetOrderingId or the
            // arrays.
            _orderingChangedSubject.OnNext(default);
        }
    }
}
