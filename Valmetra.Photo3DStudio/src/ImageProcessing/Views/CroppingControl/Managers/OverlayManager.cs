/*
 * Draws a half-transparent black layer over the whole canvas with a hole where the crop rectangle
 * is, and a dashed white border around that hole. Each UpdateOverlay call recomputes both shapes
 * from the RectangleManager's DisplayRect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl.Managers
{
    /// <summary>
    /// Dims the canvas outside the crop rectangle and draws its border.
    /// </summary>
    internal class OverlayManager
    {
        private readonly Canvas _canvas;
        private readonly RectangleManager _rectangleManager;
        private readonly Path _overlay;
        private readonly Rectangle _border;

        public OverlayManager(Canvas canvas, RectangleManager rectangleManager)
        {
            _canvas = canvas;
            _rectangleManager = rectangleManager;
            _overlay = new Path { Fill = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)) };
            _border = new Rectangle { Stroke = Brushes.White, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 2 } };
            _canvas.Children.Add(_overlay);
            _canvas.Children.Add(_border);
        }

        public void UpdateOverlay()
        {
            var rect = _rectangleManager.DisplayRect;
            // Exclude subtracts the crop rectangle from the full canvas area, so only the outside
            // is dimmed. The canvas size is read on each call, so a resize takes another call
            // before the overlay fits again.
            _overlay.Data = new CombinedGeometry(GeometryCombineMode.Exclude,
                new RectangleGeometry(new Rect(0, 0, _canvas.ActualWidth, _canvas.ActualHeight)),
                new RectangleGeometry(rect));
            Canvas.SetLeft(_border, rect.X);
            Canvas.SetTop(_border, rect.Y);
            _border.Width = rect.Width;
            _border.Height = rect.Height;
        }
    }
}
