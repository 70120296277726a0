/*
 * Adorner that lays a Canvas over an element so the user can drag out a crop rectangle for an
 * image. Four managers share that canvas. The rectangle manager holds the crop state in the
 * processed image's pixel coordinates, and the overlay, thumb and text managers read from it.
 * Mouse input and programmatic updates both go to the rectangle manager first. The other managers
 * are then refreshed and OnCroppingRectangleChanged is raised with the reference-space rectangle.
 * Mouse moves only take effect between a left-button press and its release.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl.Managers;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;
using Canvas = System.Windows.Controls.Canvas;
using UIElement = System.Windows.UIElement;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl
{
    public class CroppingAdorner : Adorner
    {
        /// <summary>
        /// Constructed before the other managers because each of them is given this instance to
        /// read the rectangle from.
        /// </summary>
        private readonly RectangleManager _rectangleManager;
        private readonly OverlayManager _overlayManager;
        private readonly ThumbManager _thumbManager;
        private readonly DisplayTextManager _displayTextManager;

        private readonly VisualCollection _visualCollection;
        private readonly Canvas _canvasOverlay;
        
        /// <summary>
        /// Set on left-button down and cleared on up; MouseMoveEventHandler returns early while it
        /// is false, so hovering never changes the crop.
        /// </summary>
        private bool _isMouseLeftButtonDown = false;

        public CroppingAdorner(UIElement adornedElement, PhotoSetImage referenceImage)
            : base(adornedElement)
        {
            // The crop is expressed in the processed image's pixel size, not in on-screen size.
            OpenCvSharp.Size referenceImageSize = referenceImage.PhotoSet.GetProcessedImageSize();

            this._visualCollection = new VisualCollection(this);

            this._canvasOverlay = new Canvas();

            this._rectangleManager = new RectangleManager(this._canvasOverlay, referenceImageSize);
            this._overlayManager = new OverlayManager(this._canvasOverlay, this._rectangleManager);
            this._thumbManager = new ThumbManager(this._canvasOverlay, this._rectangleManager);
            this._displayTextManager = new DisplayTextManager(this._canvasOverlay, this._rectangleManager);

            // The canvas is the adorner's only visual child; VisualChildrenCount and
            // GetVisualChild both read this collection.
            this._visualCollection.Add(this._canvasOverlay);

            // Add handlers for resizing.
            this.MouseLeftButtonDown += this.ReportMouseLeftButtonDownEvent;
            this.MouseMove += this.MouseMoveEventHandler;
            this.MouseLeftButtonUp += this.MouseLeftButtonUpEventHandler;
            // Draws the overlay once the adorner is loaded, before any user interaction.
            this.Loaded += delegate(object sender, RoutedEventArgs args)
            {
                this._overlayManager.UpdateOverlay();
            };

            // Any change reported by the rectangle manager gets the same refresh sequence as
            // UpdateCropping, then is forwarded to subscribers.
            this._rectangleManager.RectangleChanged += delegate()
            {
                this._overlayManager.UpdateOverlay();
                this._displayTextManager.UpdateSizeText();

                this._thumbManager.ShowThumbs(true);
                this._thumbManager.UpdateThumbsPosition();

                this._displayTextManager.ShowText(true);
                this._displayTextManager.UpdateSizeText();

                this.OnCroppingRectangleChanged?.Invoke(this._rectangleManager.ReferenceCroppedRect);
            };
        }

        /// <summary>
        /// The payload is ReferenceCroppedRect, in reference-image pixels rather than screen units.
        /// </summary>
        public event SenderlessEventHandler<OpenCvSharp.Rect>? OnCroppingRectangleChanged;
        
        protected override int VisualChildrenCount => this._visualCollection.Count;

        public CroppedArea GetCroppedArea()
        {
            return new CroppedArea(this._rectangleManager.ReferenceSize, this._rectangleManager.ReferenceCroppedRect);
        }

        /// <summary>
        /// Arguments left null are passed as null to UpdateByAbsoluteValues along with
        /// lastAxisChanged; views are then refreshed and the event raised.
        /// </summary>
        public void UpdateCropping
        (
            int? left = null, int? top = null, int? width = null, int? height = null, DragAxis lastAxisChanged = DragAxis.Horizontal
        )
        {
            // Update with absolute values
            this._rectangleManager.UpdateByAbsoluteValues(left, top, width, height, lastAxisChanged);

            this._overlayManager.UpdateOverlay();
            this._displayTextManager.UpdateSizeText();
            this._thumbManager.ShowThumbs(true);
            this._thumbManager.UpdateThumbsPosition();

            this._displayTextManager.ShowText(true);
            this._displayTextManager.UpdateSizeText();

            this.OnCroppingRectangleChanged?.Invoke(this._rectangleManager.ReferenceCroppedRect);
        }

        /// <summary>
        /// Only the thumbs are repositioned here; the overlay and text are not redrawn and no
        /// change event is raised.
        /// </summary>
        public void SetPreserveAspectRatio(bool value, double aspectRatio)
        {
            this._rectangleManager.SetPreserveAspectRatio(value, aspectRatio);
            this._thumbManager.UpdateThumbsPosition();
        }

        public void ReportMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            this._rectangleManager.MouseLeftButtonDownEventHandler(e);
            this._overlayManager.UpdateOverlay();

            // If no rectangle size => no resizing operation is possible => hide the thumbs
            if (Math.Abs(this._rectangleManager.RectangleWidth) < 0.00001 && Math.Abs(this._rectangleManager.RectangleHeight) < 0.00001)
            {
                this._thumbManager.ShowThumbs(false);
                this._displayTextManager.ShowText(false);
            }

            // Set last, so MouseMove events that follow this press update the rectangle.
            this._isMouseLeftButtonDown = true;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this._visualCollection[index];
        }

        /// <inheritdoc cref="FrameworkElement.ArrangeOverride"/>
        protected override Size ArrangeOverride(Size size)
        {
            Size renderSize = base.ArrangeOverride(size);

            // The canvas is placed at the origin with the adorned element's render size, so
            // overlay coordinates line up with the element.
            this._canvasOverlay.Arrange(new Rect(0, 0,
                this.AdornedElement.RenderSize.Width, this.AdornedElement.RenderSize.Height));

            return renderSize;
        }

        private void MouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            if (!this._isMouseLeftButtonDown)
                return;

            this._rectangleManager.MouseMoveEventHandler(e);
            
            this._overlayManager.UpdateOverlay();

            this._thumbManager.ShowThumbs(true);

            this._displayTextManager.ShowText(true);
            this._displayTextManager.UpdateSizeText();

            this._thumbManager.UpdateThumbsPosition();

            this.OnCroppingRectangleChanged?.Invoke(this._rectangleManager.ReferenceCroppedRect);
        }

        /// <summary>
        /// Clearing the flag after the rectangle manager finishes stops later moves from altering
        /// the crop.
        /// </summary>
        private void MouseLeftButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            this._rectangleManager.MouseLeftButtonUpEventHandler();
            
            this.ReleaseMouseCapture();

            this._isMouseLeftButtonDown = false;
        }
    }
}
