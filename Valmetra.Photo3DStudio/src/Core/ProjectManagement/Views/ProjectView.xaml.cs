/*
 * Code-behind for the project's live-view panel that redraws a grid overlay on each live-view
 * image container. While the view is loaded, it subscribes to the aggregator's live-view image
 * collection and to camera reordering. It redraws on non-update changes, on updates that change an
 * item's ordering id or camera, and on the change sets that follow a reorder. Unloading disposes
 * all these subscriptions. A redraw also runs synchronously on every view-model property change
 * and whenever a container's preview grid resizes.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AvalonDock.Controls;
using Catel.IoC;
using Catel.Windows.Controls;
using OneOf.Types;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    using System;
    using System.Reactive.Linq;
    using DynamicData;

    // ReSharper disable once InconsistentNaming
    // ReSharper disable once RedundantExtendsListEntry
    public partial class ProjectView : Catel.Windows.Controls.UserControl
    {
        /// <summary>
        /// Recreated on every load and disposed on unload, so repeated load and unload cycles do
        /// not stack subscriptions.
        /// </summary>
        CompositeDisposable _subscriptions;

        readonly ILiveViewAggregatorService _liveViewAggregatorService;
        readonly ICameraOrderingService _cameraOrderingService;

        public ProjectView()
        {
            _liveViewAggregatorService = this.GetDependencyResolver().Resolve<ILiveViewAggregatorService>();
            _cameraOrderingService = this.GetDependencyResolver().Resolve<ICameraOrderingService>();

            InitializeComponent();
        }

        protected override void OnLoaded(EventArgs e)
        {
            base.OnLoaded(e);

            _subscriptions = new CompositeDisposable();

            // Redraws for every change set except pure updates; updates are filtered separately
            // below so that only the relevant ones cause a redraw.
            _subscriptions.Add(_liveViewAggregatorService.ActiveLiveViewImages
                .Connect()
                .ObserveOnDispatcher()
                .WhereReasonsAreNot(ChangeReason.Update)
                .Subscribe(_ => ReloadPreviewGrid()));

            // Publish().RefCount() shares one underlying connection; the empty subscription below
            // keeps it connected while loaded, so later subscribers get only later change sets and
            // not a fresh initial snapshot.
            var changesHot = _liveViewAggregatorService.ActiveLiveViewImages.Connect().Publish().RefCount();

            _subscriptions.Add(changesHot.Subscribe());

            // After each ordering change, each of the next four change sets on the shared stream
            // triggers a redraw.
            _subscriptions.Add(
                _cameraOrderingService.OrderingChanged
                    .SelectMany(_ => changesHot.Take(4))
                    .ObserveOnDispatcher()
                    .Subscribe(_ => ReloadPreviewGrid()));

            _subscriptions.Add(_liveViewAggregatorService.ActiveLiveViewImages.Connect()
                .ObserveOnDispatcher()
                .OnItemUpdated((current, previous) =>
                {
                    // Redraws only when an updated item's ordering id or camera differs from its
                    // previous value; other updates are ignored.
                    if (current.OrderingId != previous.OrderingId ||
                        current.Camera != previous.Camera)
                    {
                        ReloadPreviewGrid();
                    }
                })
                .Subscribe());
        }

        protected override void OnUnloaded(EventArgs e)
        {
            _subscriptions?.Dispose();

            base.OnUnloaded(e);
        }

        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            // Invoke runs the redraw synchronously on the UI thread and blocks the caller until it
            // finishes.
            Dispatcher.Invoke(ReloadPreviewGrid);
        }

        void ReloadPreviewGrid()
        {
            if (ViewModel is not ViewModels.ProjectViewModel viewModel)
            {
                return;
            }

            // Nothing is drawn until the items control has generated its UniformGrid panel.
            var uniformGrid = LiveViewImagesItems.FindVisualChildren<UniformGrid>().FirstOrDefault();
            if (uniformGrid == null)
            {
                return;
            }

            // Containers are recognized by their Tag; a container must hold both an Image and a
            // Grid child, or it is skipped.
            var items = uniformGrid.FindVisualChildren<Grid>()
                .Where(g => g.Tag is string tag && tag == "LiveViewImageContainer");

            foreach (var item in items)
            {
                var image = item.Children.OfType<Image>().FirstOrDefault();
                var previewGrid = item.Children.OfType<Grid>().FirstOrDefault();

                if (image != null && previewGrid != null)
                {
                    PreviewGridDrawer.RedrawPreviewGrid(previewGrid, image, viewModel.GridType, viewModel.GridColor);

                    // Removing before adding keeps exactly one handler per grid, even though this
                    // method runs many times.
                    previewGrid.SizeChanged -= OnGridSizeChanged;
                    previewGrid.SizeChanged += OnGridSizeChanged;
                }
            }
        }

        void OnGridSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // A resize of any one grid redraws every container.
            ReloadPreviewGrid();
        }
    }
}
