/*
 * Thumb used as a crop handle, drawn in OnRender as a white square with a black border and a small
 * black inner square. SetPosition centres it on a point of the parent Canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl.Thumbs
{
    internal class ThumbCrop : Thumb
    {
        public double ThumbSize
        {
            get;
        }

        public ThumbCrop(double thumbSize)
        {
            this.ThumbSize = thumbSize;
        }

        public void SetPosition(double x, double y)
        {
            // Offsetting by half the size centres the handle: ThumbSize 10 at (100, 50) gives Left
            // 95 and Top 45.
            Canvas.SetTop(this, y - ThumbSize / 2);
            Canvas.SetLeft(this, x - ThumbSize / 2);
        }

        protected override Visual GetVisualChild(int index)
        {
            return null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draw the ThumbCrop as a square with a filled inner square.
            drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 2), new Rect(new Size(this.ThumbSize, this.ThumbSize)));
            // The inner square uses a fixed offset of 2 and a size of 6, so it does not scale with
            // ThumbSize and is centred only when ThumbSize is 10.
            drawingContext.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 0), new Rect(2, 2, 6, 6));
        }
    }
}
