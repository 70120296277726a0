/*
 * Builds eight thumbs from pairs of edge signs, forwards each thumb's drag to
 * RectangleManager.MoveEdges, and places the thumbs on the display rectangle when
 * UpdateThumbsPosition is called.
 */
using System.Windows;
using System.Windows.Controls;
using Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl.Thumbs;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl.Managers
{
    /// <summary>
    /// Eight thumbs on the corners and edge centres of the crop rectangle; dragging one moves its
    /// edges.
    /// </summary>
    internal class ThumbManager
    {
        private const double ThumbSize = 10;

        private readonly RectangleManager _rectangleManager;

        // Each thumb: which edges it moves (-1 left/top, 1 right/bottom, 0 none) per axis.
        private readonly (ThumbCrop Thumb, int X, int Y)[] _thumbs;

        public ThumbManager(Canvas canvas, RectangleManager rectangleManager)
        {
            _rectangleManager = rectangleManager;
            _thumbs = new[] { (-1, -1), (0, -1), (1, -1), (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0) }
                .Select(p => (new ThumbCrop(ThumbSize) { Width = ThumbSize, Height = ThumbSize }, p.Item1, p.Item2))
                .ToArray();

            foreach (var (thumb, x, y) in _thumbs)
            {
                // Only axes with a non-zero sign move an edge. For example, the top-centre thumb
                // (0, -1) passes only VerticalChange, as the top offset. The corner thumbs and the
                // left and right thumbs report Horizontal; only the top and bottom centre thumbs
                // report Vertical.
                thumb.DragDelta += (sender, e) => _rectangleManager.MoveEdges(
                    x < 0 ? e.HorizontalChange : 0, y < 0 ? e.VerticalChange : 0,
                    x > 0 ? e.HorizontalChange : 0, y > 0 ? e.VerticalChange : 0,
                    x != 0 ? DragAxis.Horizontal : DragAxis.Vertical);
                canvas.Children.Add(thumb);
            }
        }

        public void ShowThumbs(bool show)
        {
            foreach (var (thumb, _, _) in _thumbs)
            {
                thumb.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void UpdateThumbsPosition()
        {
            var rect = _rectangleManager.DisplayRect;
            foreach (var (thumb, x, y) in _thumbs)
            {
                // (x + 1) / 2 maps -1, 0 and 1 to 0, half and all of the width. For example, rect
                // X 100 with width 200 gives 100, 200 and 300.
                thumb.SetPosition(rect.X + rect.Width * (x + 1) / 2, rect.Y + rect.Height * (y + 1) / 2);
            }
        }
    }
}
