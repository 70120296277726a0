/*
 * Turns each camera's live-view stream into decoded, rotated and optionally annotated WPF bitmaps,
 * and keeps them in a cache keyed by camera. Frames are decoded on the task pool, and a shared
 * frame counter forces periodic garbage collections. When the camera ordering changes, Update
 * changes that carry the new ordering id with the same image are merged into the published cache.
 * Rotation and effect are read from the mediator for every frame, so a change applies to the next
 * frame.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using DynamicData;
using OneOf;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.Utility;
using Valmetra.Photo3DStudio.Utility.Extensions;
using System.Windows.Media.Imaging;
using OneOf.Types;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
   /// <summary>
   /// OrderingId is the ordering service's value for the camera at the time the frame was decoded
   /// or the ordering last changed.
   /// </summary>
   public record LiveViewImageInfo(
       CameraController Camera, 
       BitmapSource EvfImage, 
       int OrderingId);

   public class LiveViewAggregatorService : ILiveViewAggregatorService
   {
      public LiveViewAggregatorService(
         ICameraManagerService cameraManagerService,
         ICameraOrderingService cameraOrderingService,
         ILiveViewMediatorService liveViewMediatorService)
      {
         _liveViewMediatorService = liveViewMediatorService;
         _garbageCollectionStopwatch = new Stopwatch();

         int evfCount = 0;

         // Each value is mapped with MapT0, so only the first OneOf case is decoded. The later
         // Filter on IsT0 drops the other cases before the cache is published, and ObserveOn moves
         // the decoding onto task-pool threads.
         var cache = cameraManagerService.Cameras
            .Connect()
            .LatestOf(camera => camera
               .LiveView
               .ObserveOn(TaskPoolScheduler.Default)
               .Select(cameraImage =>
                  cameraImage
                     .MapT0(ci =>
                     {
                        // Disposes the frame's stream once the frame has been decoded into a
                        // bitmap.
                        using var _ = ci.Stream;

                        // defensive coding in case users added images to it
                        ci.Stream.Position = 0;

                        var bitmapSourceEvf = GetEvfImage(ci.Stream);

                        Interlocked.Increment(ref evfCount);

                        // The counter is shared by all cameras. The 13th frame since the last
                        // reset makes it 13, which resets it to 0 and forces a collection.
                        if (evfCount > 12)
                        {
                           Interlocked.Exchange(ref evfCount, 0);
                           GC.Collect();
                        }

                        return new LiveViewImageInfo(
                           camera,
                           bitmapSourceEvf,
                           cameraOrderingService.GetOrderingId(camera));
                     }))
            )
            .AsObservableCache()
            .Connect()
            .Filter(info => info.IsT0)
            .Transform(info => info.AsT0)
            .AsObservableCache();

         ActiveLiveViewImages = cache
            .Connect()
            .Merge(
               cameraOrderingService
                  .OrderingChanged
                  .Select(_ =>
                  {
                     // Rebuilt for each ordering change from the cache's current items, and an
                     // item is included only when its id differs. For example, a camera that moves
                     // from id 2 to 0 yields one Update with Previous 2 and Current 0, cameras
                     // that did not move yield nothing, and the change set may be empty.
                     var changeSet = new ChangeSet<LiveViewImageInfo, CameraController>();

                     changeSet.AddRange(
                        cache
                           .Items
                           .Select(oldItem => new Change<LiveViewImageInfo, CameraController>(
                                ChangeReason.Update,
                                oldItem.Camera,
                                new LiveViewImageInfo(
                                    oldItem.Camera,
                                    oldItem.EvfImage,
                                    cameraOrderingService.GetOrderingId(oldItem.Camera)),
                                oldItem))
                           .Where(change => change.Current.OrderingId != change.Previous.Value.OrderingId)
                     );

                     return changeSet;
                  })
               )
            .AsObservableCache();
      }

      private readonly ILiveViewMediatorService _liveViewMediatorService;

      public IObservableCache<LiveViewImageInfo, CameraController> ActiveLiveViewImages { get; }

      private BitmapSource GetEvfImage(Stream stream)
      {
         // ImreadModes.Color forces a three-channel BGR decode, whatever the stream's own channel
         // count.
         using var matBgr = Mat.FromStream(stream, ImreadModes.Color);
         ImageHelper.RotateFlip(matBgr, _liveViewMediatorService.Rotation, false);

         switch (_liveViewMediatorService.SelectedLiveViewEffect)
         {
            case LiveViewEffect.Overexposure:
               var filter = new OverexposureFilter(255, Scalar.Red.ToVec3b());
               filter.ApplyInPlace(matBgr);
               // Each effect falls through to the None case, so conversion and freezing happen in
               // one place.
               goto case LiveViewEffect.None;
            case LiveViewEffect.FocusPeaks:
               var focusFilter = new FocusPeaksFilter();
               focusFilter.ApplyInPlace(matBgr);
               goto case LiveViewEffect.None;
            default:
               // Any effect value not listed here throws.
               throw new ArgumentOutOfRangeException(nameof(LiveViewEffect));

            case LiveViewEffect.None:
               var bitmapSourceEvf = matBgr.ToBitmapSource();
               // Frozen so that the bitmap, created on a task-pool thread, can be read from the UI
               // thread.
               bitmapSourceEvf.Freeze();
               return bitmapSourceEvf;
         }
      }

      private readonly Stopwatch _garbageCollectionStopwatch;
   }
}
