/*
 * Code-behind for a photo-set preview that passes user input to PhotoSetViewModel and redraws a
 * grid overlay. Dragging with the left button sends movement deltas to the view model, with small
 * cross-axis movement dropped. A left click goes to the cropping adorner while one is shown, and
 * otherwise to the color-picker service as coordinates relative to the image. The grid is redrawn
 * when the preview resizes and, queued through the dispatcher, after any view-model property
 * change. DisplayCroppingAdorner and HideCroppingAdorner must alternate, because each throws if
 * the adorner is already present or already absent.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Catel.IoC;
using Catel.Windows.Controls;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;
// ReSharper disable AssignmentIsFullyDiscarded

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO.Abstractions;
    using Catel.Services;
    using System.Runtime.CompilerServices;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;

    // ReSharper disable once InconsistentNaming
    // ReSharper disable once RedundantExtendsListEntry
    public partial class PhotoSetView : Catel.Windows.Controls.UserControl
    {
        /// <summary>
        /// Last drag position in MouseControlContainer coordinates; the default (0,0) point means
        /// no drag is in progress, so the first move of a drag only records a position.
        /// </summary>
        Point _previousMousePosition;
        /// <summary>
        /// The adorner currently shown over the preview, or null; at most one exists at a time.
        /// </summary>
        CroppingAdorner _croppingAdorner;

        readonly IColorLevelsColorPickerService _colorPickerService;
        readonly Cursor _eyedropperCursor;

        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        public PhotoSetView()
        {
            InitializeComponent();

            // Keeps the overlay in step with the preview by redrawing it on each size change.
            PhotoSetImagePreviewView.SizeChanged += (sender, args) => ReloadPreviewGrid();

            var fs = this.GetDependencyResolver().Resolve<IFileSystem>();
            _colorPickerService = this.GetDependencyResolver().Resolve<IColorLevelsColorPickerService>();

            // The path is built from the application's base directory. The cursor file must exist
            // there when the view is constructed, or the Cursor constructor throws.
            var cursorPath = fs.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Cursors", "eyedropper.cur");
            _eyedropperCursor = new Cursor(cursorPath);
        }

        public CroppingAdorner DisplayCroppingAdorner(PhotoSetImage referenceImage)
        {
            if (_croppingAdorner != null)
            {
                throw new InvalidOperationException("CroppingAdorner is already present on PhotoSetView");
            }

            // The adorner is attached to the preview's adorner layer, and the same instance is
            // returned so the caller can drive it.
            _croppingAdorner = new CroppingAdorner(PhotoSetImagePreviewView, referenceImage);
            AdornerLayer.GetAdornerLayer(PhotoSetImagePreviewView).Add(_croppingAdorner);
            return _croppingAdorner; 
        }

        public void HideCroppingAdorner()
        {
            if (_croppingAdorner == null)
            {
                throw new InvalidOperationException("CroppingAdorner is not present on PhotoSetView");
            }

            // The null-conditional skips removal if the preview has no adorner layer; the field is
            // cleared either way, so DisplayCroppingAdorner can be called again.
            AdornerLayer.GetAdornerLayer(PhotoSetImagePreviewView)?.Remove(_croppingAdorner);
            _croppingAdorner = null;
        }

        public void SetCroppingAdornerVisibility(bool isVisible)
        {
            if (_croppingAdorner != null)
            {
                _croppingAdorner.Visibility = isVisible.GetVisibility();
            }
        }

        protected override void OnViewModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(e);

            // BeginInvoke queues the redraw instead of running it inside the property-change
            // notification, so every property change causes one redraw after the current
            // dispatcher work.
            this.GetDependencyResolver().Resolve<IDispatcherService>().BeginInvoke(ReloadPreviewGrid);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Resetting to the (0,0) sentinel ends the drag, so the next move starts a new one
            // instead of jumping from the old position.
            _previousMousePosition = new Point();
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // Releasing a button ends the drag in the same way as leaving the control.
            _previousMousePosition = new Point();
        }

        void ReloadPreviewGrid()
        {
            if (ViewModel is not PhotoSetViewModel viewModel)
            {
                return;
            }

            // Before layout the preview reports a zero size; drawing waits until it has at least
            // one unit in each direction, and the SizeChanged handler redraws once it does.
            if (PhotoSetImagePreviewView.RenderSize.Width < 1 ||
                PhotoSetImagePreviewView.RenderSize.Height < 1)
            {
                return;
            }

            PreviewGridDrawer.RedrawPreviewGrid(PreviewGrid, PhotoSetImagePreviewView, viewModel.GridType, viewModel.GridColor);
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed ||
                ViewModel is not PhotoSetViewModel vm)
            {
                return;
            }

            var currentPosition = e.GetPosition(MouseControlContainer);

            // A position of exactly (0,0) also counts as no previous position, so a drag through
            // the container's top-left corner restarts there.
            if (_previousMousePosition == new Point())
            {
                _previousMousePosition = currentPosition;
                return;
            }

            var xDistance = currentPosition.X - _previousMousePosition.X;
            var yDistance = currentPosition.Y - _previousMousePosition.Y;

            // A move mostly along one axis drops the other. For dx=9, dy=2, 9/3=3 > 2, so dy
            // becomes 0. For dx=4, dy=2, neither axis is more than three times the other, so both
            // are reported.
            if (Math.Abs(xDistance) / 3 > Math.Abs(yDistance))
            {
                yDistance = 0;
            }
            else if (Math.Abs(yDistance) / 3 > Math.Abs(xDistance))
            {
                xDistance = 0;
            }

            vm.ReportMouseMove(xDistance, yDistance);

            _previousMousePosition = currentPosition;
        }

        void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = sender as ListBox;

            // Only the first newly selected item is scrolled into view; a change that only
            // deselects has no added items and is ignored.
            var selectedItem = e.AddedItems.Cast<object>().FirstOrDefault();
            if (selectedItem != null)
            {
                listView?.ScrollIntoView(selectedItem);
            }
        }

        void OnListBoxItemClicked(object sender, MouseButtonEventArgs e)
        {
            // Only a click on an item that is already selected calls ChangeSelectedImage; the cast
            // assumes the view model is a PhotoSetViewModel.
            if ((sender is ListBoxItem listBoxItem) && listBoxItem.IsSelected)
            {
                if (listBoxItem.Content is PhotoSetImage clickedPhotoSetImage)
                {
                    ((PhotoSetViewModel)ViewModel).ChangeSelectedImage(clickedPhotoSetImage);
                }
            }
        }

        void PhotoSetImagePreviewView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_croppingAdorner != null)
            {
                // The cropping adorner takes precedence over the color picker and captures the
                // mouse, so it keeps getting move and release events after the pointer leaves it.
                _croppingAdorner.CaptureMouse();
                _croppingAdorner.ReportMouseLeftButtonDownEvent(sender, e);
            }
            else if (_colorPickerService.IsColorPickerActive && 
                e.OriginalSource is Image {ActualWidth: var width, ActualHeight: var height} image)
            {
                // The position is divided by the image's rendered size; for example, a click at
                // (50, 25) on a 200×100 image reports (0.25, 0.25).
                var clickPosition = e.GetPosition(image);
                var relativeClickPositionX = clickPosition.X / width;
                var relativeClickPositionY = clickPosition.Y / height;

                _colorPickerService.ReportMouseClick(relativeClickPositionX, relativeClickPositionY);
            }
        }

        void PhotoSetImagePreviewView_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The eyedropper cursor is set only if picking is active when the pointer enters;
            // leaving always restores the arrow.
            if (_colorPickerService.IsColorPickerActive)
            {
                ((PhotoSetImagePreviewView)sender).Cursor = _eyedropperCursor;
            }
            base.OnMouseEnter(e);
        }

        void PhotoSetImagePreviewView_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ((PhotoSetImagePreviewView)sender).Cursor = Cursors.Arrow;
            base.OnMouseLeave(e);
        }
    }
}
