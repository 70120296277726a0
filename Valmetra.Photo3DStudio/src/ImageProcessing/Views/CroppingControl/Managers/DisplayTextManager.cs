/*
 * Shows the crop size as a label on the canvas. The owner calls UpdateSizeText after each change
 * of the rectangle, and ShowText to hide or show the label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl.Managers
{
    /// <summary>
    /// Shows the crop size in reference pixels above the rectangle.
    /// </summary>
    internal class DisplayTextManager
    {
        private readonly RectangleManager _rectangleManager;
        private readonly TextBlock _text;

        public DisplayTextManager(Canvas canvas, RectangleManager rectangleManager)
        {
            _rectangleManager = rectangleManager;
            _text = new TextBlock { Foreground = Brushes.White, Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)) };
            canvas.Children.Add(_text);
        }

        public void UpdateSizeText()
        {
            var rect = _rectangleManager.ReferenceCroppedRect;
            var displayRect = _rectangleManager.DisplayRect;
            _text.Text = $"{rect.Width} × {rect.Height}";
            Canvas.SetLeft(_text, displayRect.X);
            // The label sits 20 canvas units above the rectangle's top, or at the top when the
            // rectangle starts 20 units or less from the canvas edge. For example, Y 35 gives 15
            // and Y 12 stays at 12.
            Canvas.SetTop(_text, displayRect.Y > 20 ? displayRect.Y - 20 : displayRect.Y);
        }

        public void ShowText(bool show)
        {
            _text.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
