/*
 * Shows the preview bitmap of the PhotoSetImage set as DataContext in a single centered Image.
 * Each DataContext change marks the previous cache entry as not loaded and fetches the new entry
 * from the preview manager service. It then waits for the entry's load, shows the result and
 * subscribes to the entry's invalidation. An invalidation repeats the same refresh through the
 * dispatcher, and unloading marks the entry not loaded and unsubscribes.
 */
using Catel.IoC;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Serilog;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    public sealed class PhotoSetImagePreviewView : UserControl
    {
        private readonly Image _imageControl;

        public PhotoSetImagePreviewView()
        {
            _imageControl = new Image();
            AddChild(_imageControl);

            Padding = new Thickness(0);
            Margin = new Thickness(0);
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;

            DataContextChanged += (sender, args) => OnDataContextChanged();
            Unloaded += OnUnloaded;
        }

        private WpfImageCacheEntryBase<BitmapSource> _cacheEntry;

        private void OnDataContextChanged()
        {
            if (_cacheEntry != null)
            {
                // The previous entry is flagged unused before being replaced or dropped.
                _cacheEntry.IsLoaded = false;
            }
            if (!(DataContext is PhotoSetImage photoSetImage))
            {
                _cacheEntry = null;
                _imageControl.Source = null;
                return;
            }

            var previewManagerService = this.GetDependencyResolver().Resolve<IPhotoSetPreviewManagerService>();
            _cacheEntry = previewManagerService.GetPreview(photoSetImage);
            try
            {
                // Result blocks the calling thread until loading ends. A failed load throws here
                // and is logged; then no handler is attached and Source keeps its previous value.
                var image = _cacheEntry.ImageLoadingTask.Result;
                _cacheEntry.Invalidated += ImageEntryOnInvalidated;
                _imageControl.Source = image;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while (re)loading preview image view.");
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_cacheEntry == null)
            {
                return;
            }
            _cacheEntry.IsLoaded = false;
            _cacheEntry.Invalidated -= ImageEntryOnInvalidated;            
        }

        private void ImageEntryOnInvalidated(WpfImageCacheEntryBase<BitmapSource> sender)
        {            
            // The refresh is queued on the application dispatcher instead of running inline on
            // whatever thread raised the event.
            Application.Current.Dispatcher.InvokeAsync(OnDataContextChanged);
        }
    }
}
