/*
 * Displays a photo set image's cached thumbnail control with a small "x" button that runs the
 * delete-frame command. The command is resolved once, in the constructor. When the DataContext
 * becomes a PhotoSetImage, the thumbnail entry is fetched from the preview manager service. After
 * its loading task completes, Background-priority dispatcher work subscribes to invalidation and
 * builds the content. Invalidation reruns that refresh synchronously on the dispatcher, and
 * unloading marks the entry not loaded and unsubscribes.
 */
using Catel.IoC;
using Catel.MVVM;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Serilog;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    public sealed class PhotoSetImageThumbnailView : UserControl
    {
        public PhotoSetImageThumbnailView()
        {
            DataContextChanged += (sender, args) => OnDataContextChanged();
            Unloaded += OnUnloaded;
            _deleteFrameCommand = this.GetDependencyResolver().Resolve<ICommandManager>().GetCommand("PhotoSetActions.DeleteFrame");
        }

        private WpfImageCacheEntryBase<Image> _cacheEntry;
        private readonly System.Windows.Input.ICommand _deleteFrameCommand;

        private void OnDataContextChanged()
        {
            // A non-PhotoSetImage context, including null, leaves the current content and entry
            // untouched.
            if (!(DataContext is PhotoSetImage photoSetImage))
            {
                return;
            }

            var previewManagerService = this.GetDependencyResolver().Resolve<IPhotoSetPreviewManagerService>();
            var cacheEntry = previewManagerService.GetThumbnail(photoSetImage);
            this._cacheEntry = cacheEntry;

            // The continuation runs whatever the task's outcome; a failed load surfaces at
            // task.Result below and is logged.
            cacheEntry.ImageLoadingTask.ContinueWith(async task =>
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        this._cacheEntry.Invalidated += ImageEntryOnInvalidated;
                        var image = task.Result;
                        // Clearing Content first detaches any previous grid from this control, so
                        // that grid can be attached again below.
                        Content = null;
                        var closeButton = new Button
                        {
                            Width = 20,
                            Height = 20,
                            Margin = new Thickness(0),
                            Content = "x",
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Top,
                            Command = _deleteFrameCommand,
                            CommandParameter = cacheEntry.PhotoSetImage
                        };
                        var grid = new Grid();
                        // A cached Image can have only one visual parent. If a Grid from an
                        // earlier refresh already holds it, that grid is reused rather than adding
                        // the image to a new one.
                        var parent = VisualTreeHelper.GetParent(image) as Grid;
                        if (parent != null)
                        {
                            // The reused grid keeps its original close button, so the button
                            // created above is discarded.
                            AddChild(parent);
                            return;
                        }
                        grid.Children.Add(image);
                        grid.Children.Add(closeButton);
                        AddChild(grid);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while loading thumbnail image view.");
                    }
                }, DispatcherPriority.Background);
            });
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

        private void ImageEntryOnInvalidated(WpfImageCacheEntryBase<Image> wpfImageCacheEntryBase)
        {
            // Invoke blocks the thread raising the event until the refresh has run at Background
            // priority.
            Application.Current.Dispatcher.Invoke(OnDataContextChanged, DispatcherPriority.Background);
        }
    }
}
