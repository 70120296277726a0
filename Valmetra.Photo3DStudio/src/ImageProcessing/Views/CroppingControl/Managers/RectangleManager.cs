/*
 * Holds the crop rectangle in whole reference pixels and derives every display value through
 * Scale, the factor that fits the whole reference image into the canvas. The mouse handlers must
 * come in down, move, up order: down records the start point and chooses between moving and
 * drawing, move updates the rectangle, and up ends the drag. Thumb drags come through MoveEdges
 * and typed values through UpdateByAbsoluteValues. Those paths and drawing go through SetRect,
 * which clamps to the image and applies the aspect ratio. Only SetPreserveAspectRatio and
 * MoveEdges raise RectangleChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl.Managers
{
    /// <summary>
    /// Keeps the crop rectangle in the reference image's pixels (ReferenceCroppedRect) and maps it
    /// onto the canvas, which shows the whole reference image. A press inside the rectangle drags
    /// it; a press outside starts a new one.
    /// </summary>
    internal class RectangleManager
    {
        private readonly Canvas _canvas;
        private OpenCvSharp.Rect _rect;
        private bool _preserveAspectRatio;
        private double _aspectRatio = 1;
        private Point _dragStart;
        private OpenCvSharp.Rect _dragStartRect;
        private bool _isMoving;
        private bool _isDragging;

        public RectangleManager(Canvas canvas, OpenCvSharp.Size referenceSize)
        {
            _canvas = canvas;
            ReferenceSize = referenceSize;
            // Starts as the whole reference image, so an untouched crop keeps every pixel.
            _rect = new OpenCvSharp.Rect(0, 0, referenceSize.Width, referenceSize.Height);
        }

        public event Action? RectangleChanged;

        public OpenCvSharp.Size ReferenceSize { get; }

        public OpenCvSharp.Rect ReferenceCroppedRect => _rect;

        /// <summary>
        /// Canvas units per reference pixel.
        /// </summary>
        public double Scale => _canvas.ActualWidth > 0 && ReferenceSize.Width > 0 && ReferenceSize.Height > 0
            ? Math.Min(_canvas.ActualWidth / ReferenceSize.Width, _canvas.ActualHeight / ReferenceSize.Height)
            : 1;

        /// <summary>
        /// Example: a 4000×3000 reference on an 800×800 canvas gives Scale min(0.2, 0.267) = 0.2,
        /// so the rect (1000, 500, 2000, 1500) shows at (200, 100, 400, 300).
        /// </summary>
        public Rect DisplayRect => new Rect(_rect.X * Scale, _rect.Y * Scale, _rect.Width * Scale, _rect.Height * Scale);

        public double RectangleWidth => _rect.Width * Scale;

        public double RectangleHeight => _rect.Height * Scale;

        public void UpdateByAbsoluteValues(int? left, int? top, int? width, int? height, DragAxis lastAxisChanged)
        {
            // A null argument keeps the current value of that side or position.
            SetRect(left ?? _rect.X, top ?? _rect.Y, width ?? _rect.Width, height ?? _rect.Height, lastAxisChanged);
        }

        public void SetPreserveAspectRatio(bool value, double aspectRatio)
        {
            _preserveAspectRatio = value;
            _aspectRatio = aspectRatio > 0 ? aspectRatio : 1;
            // Re-applies the new ratio to the current rectangle at once, with the width leading. A
            // non-positive ratio has already fallen back to 1.
            SetRect(_rect.X, _rect.Y, _rect.Width, _rect.Height, DragAxis.Horizontal);
            RectangleChanged?.Invoke();
        }

        /// <summary>
        /// Moves the given edges by canvas units (a thumb drag).
        /// </summary>
        public void MoveEdges(double left, double top, double right, double bottom, DragAxis lastAxisChanged)
        {
            // Offsets arrive in canvas units and are divided by Scale: at Scale 0.5, a 10-unit
            // drag moves the edge by 20 pixels. When a dragged edge passes the opposite one, Min
            // and Abs swap them, so width and height stay non-negative.
            var x1 = _rect.Left + left / Scale;
            var y1 = _rect.Top + top / Scale;
            var x2 = _rect.Right + right / Scale;
            var y2 = _rect.Bottom + bottom / Scale;
            SetRect((int)Math.Round(Math.Min(x1, x2)), (int)Math.Round(Math.Min(y1, y2)),
                (int)Math.Round(Math.Abs(x2 - x1)), (int)Math.Round(Math.Abs(y2 - y1)), lastAxisChanged);
            RectangleChanged?.Invoke();
        }

        public void MouseLeftButtonDownEventHandler(MouseButtonEventArgs e)
        {
            _dragStart = ToReference(e.GetPosition(_canvas));
            _dragStartRect = _rect;
            // Contains is tested with truncated coordinates. A press inside starts a move; any
            // other press starts a new rectangle of zero size at the press point.
            _isMoving = _rect.Contains((int)_dragStart.X, (int)_dragStart.Y);
            _isDragging = true;
            if (!_isMoving)
            {
                _rect = new OpenCvSharp.Rect((int)_dragStart.X, (int)_dragStart.Y, 0, 0);
            }

            // Capturing the mouse keeps move and up events arriving while the pointer is outside
            // the canvas.
            _canvas.CaptureMouse();
        }

        public void MouseMoveEventHandler(MouseEventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }

            var position = ToReference(e.GetPosition(_canvas));
            if (_isMoving)
            {
                // The offset is measured from the rectangle at mouse down rather than summed per
                // event, and clamped so the rectangle stays inside the image. The size is
                // unchanged, so SetRect and the aspect ratio are not involved.
                var x = Math.Clamp(_dragStartRect.X + (int)(position.X - _dragStart.X), 0, ReferenceSize.Width - _rect.Width);
                var y = Math.Clamp(_dragStartRect.Y + (int)(position.Y - _dragStart.Y), 0, ReferenceSize.Height - _rect.Height);
                _rect = new OpenCvSharp.Rect(x, y, _rect.Width, _rect.Height);
            }
            else
            {
                // The new rectangle spans from the start point to the current point in either
                // direction. It always passes Horizontal, so with a fixed ratio the height follows
                // the width.
                SetRect((int)Math.Min(_dragStart.X, position.X), (int)Math.Min(_dragStart.Y, position.Y),
                    (int)Math.Abs(position.X - _dragStart.X), (int)Math.Abs(position.Y - _dragStart.Y), DragAxis.Horizontal);
            }
        }

        public void MouseLeftButtonUpEventHandler()
        {
            _isDragging = false;
            _canvas.ReleaseMouseCapture();
        }

        private Point ToReference(Point canvasPoint)
        {
            // Points beyond the scaled image, such as the letterbox area, are clamped onto the
            // image's edge.
            return new Point(Math.Clamp(canvasPoint.X / Scale, 0, ReferenceSize.Width), Math.Clamp(canvasPoint.Y / Scale, 0, ReferenceSize.Height));
        }

        /// <summary>
        /// Keeps the rectangle inside the reference image; with a fixed aspect ratio the side of
        /// the other axis follows the one changed last.
        /// </summary>
        private void SetRect(int x, int y, int width, int height, DragAxis lastAxisChanged)
        {
            // Position is clamped first, then the size to what is left. For example, on a
            // 1000-pixel-wide reference, x 900 with width 300 becomes width 100.
            x = Math.Clamp(x, 0, ReferenceSize.Width);
            y = Math.Clamp(y, 0, ReferenceSize.Height);
            width = Math.Clamp(width, 0, ReferenceSize.Width - x);
            height = Math.Clamp(height, 0, ReferenceSize.Height - y);
            if (_preserveAspectRatio)
            {
                if (lastAxisChanged == DragAxis.Horizontal)
                {
                    // Example: ratio 1.5 with width 300 gives height 200.
                    height = (int)Math.Round(width / _aspectRatio);
                }
                else
                {
                    width = (int)Math.Round(height * _aspectRatio);
                }

                // A derived side that overflows is cut to fit and the other side is derived again.
                // For example, on a 1000×800 reference with y 700, width 300 and ratio 1.5: height
                // 200 > 100, so height becomes 100 and width 150.
                if (height > ReferenceSize.Height - y)
                {
                    height = ReferenceSize.Height - y;
                    width = (int)Math.Round(height * _aspectRatio);
                }

                if (width > ReferenceSize.Width - x)
                {
                    width = ReferenceSize.Width - x;
                    height = (int)Math.Round(width / _aspectRatio);
                }
            }

            _rect = new OpenCvSharp.Rect(x, y, width, height);
        }
    }
}
