// Stand-in for ToastNotifications' position providers (the package is not served): where the
// toasts are stacked on the screen.
using System.Windows;

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public interface IPositionProvider
    {
        /// <summary>Top-left point of a toast of the given size placed after <paramref name="offset"/> pixels of earlier toasts.</summary>
        Point GetPosition(double width, double height, double offset);
    }

    /// <summary>Stacks the toasts from a corner of the primary screen's work area.</summary>
    public class PrimaryScreenPositionProvider : IPositionProvider
    {
        private readonly Corner _corner;
        private readonly double _offsetX;
        private readonly double _offsetY;

        public PrimaryScreenPositionProvider(Corner corner, double offsetX, double offsetY)
        {
            _corner = corner;
            _offsetX = offsetX;
            _offsetY = offsetY;
        }

        public Point GetPosition(double width, double height, double offset)
        {
            Rect area = SystemParameters.WorkArea;
            bool left = _corner == Corner.TopLeft || _corner == Corner.BottomLeft;
            bool top = _corner == Corner.TopLeft || _corner == Corner.TopRight;
            double x = left ? area.Left + _offsetX : area.Right - _offsetX - width;
            double y = top ? area.Top + _offsetY + offset : area.Bottom - _offsetY - offset - height;
            return new Point(x, y);
        }
    }
}
