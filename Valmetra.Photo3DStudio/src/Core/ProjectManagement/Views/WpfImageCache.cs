/*
 * Caches thumbnail Image controls for photo set images, built from each image's current thumbnail
 * file. The bitmap is read on a worker thread, but the Image control is created on the application
 * dispatcher so that it belongs to the UI thread. Once its control exists, each entry hooks the
 * control's Loaded and Unloaded events so that IsLoaded tracks whether the control is in a visual
 * tree. Load failures are logged and produce a null control instead of a faulted task.
 */
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Serilog;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    public class WpfImageCache: WpfImageCacheBase<Image>
    {
        public WpfImageCache(IProjectsLocationProviderService projectsLocationProviderService) : base(projectsLocationProviderService)
        {
        }

        protected override string KeyPostfix => "thumbnail";
    
        protected override WpfImageCacheEntryBase<Image> CreateValue(PhotoSetImage image)
        {
            return new WpfImageCacheEntry(LoadImage(image), GetKey(image), image);
        }
        protected override string GetFileNameForImage(PhotoSetImage image)
        {
            return image.CurrentThumbnailFileName;
        }

        private Task<Image> LoadImage(PhotoSetImage image)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var bitmap = LoadBitmap(image);
                    // The control is assigned inside the dispatcher callback; awaiting InvokeAsync
                    // ensures it is set before being returned.
                    Image control = null;
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        control = new Image
                        {
                            Source = bitmap
                        };
                    }, DispatcherPriority.Background);
                    return control;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error during loading of image with key {Key}", GetKey(image));
                    return null;
                }
            });
        }


        private class WpfImageCacheEntry : WpfImageCacheEntryBase<Image>
        {
            public WpfImageCacheEntry(Task<Image> imageLoadingTask, string cacheKey, PhotoSetImage photoSetImage) : base(imageLoadingTask, cacheKey, photoSetImage)
            {
                // The hooks are attached on the dispatcher once loading finishes. If the load
                // returned null, subscribing throws and is logged, and IsLoaded is never driven by
                // a control for this entry.
                imageLoadingTask.ContinueWith(
                    async task =>
            {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            try
                            {
                                var image = task.Result;
                                image.Loaded += (sender, args) =>
                                {
                                    Log.Debug("Image from cache entry with {Key} is attached to visual tree", CacheKey);
                                    IsLoaded = true;
                                };
                                image.Unloaded += (sender, args) =>
                                {
                                    Log.Debug("Image from cache entry with {Key} is detached from visual tree", CacheKey);
                                    IsLoaded = false;
                                };
                            }
                            catch (Exception e)
                            {
                                Log.Error(e, "Error during subscribing to cached Image control events with key {Key}", CacheKey);
                            }
                        }, DispatcherPriority.Background);
                    });
            }
        }
    }
}
