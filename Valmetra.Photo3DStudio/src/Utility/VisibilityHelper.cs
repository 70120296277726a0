using System.Windows;

namespace Valmetra.Photo3DStudio.Utility
{
    public static class VisibilityHelper
    {
        /// <summary>
        /// <paramref name="visible"/> when the value is true, <paramref name="hidden"/> otherwise.
        /// </summary>
        public static Visibility GetVisibility(this bool value, Visibility hidden = Visibility.Hidden, Visibility visible = Visibility.Visible) =>
            value ? visible : hidden;

        /// <summary>
        /// <paramref name="visible"/> when the value is false, <paramref name="hidden"/> otherwise.
        /// </summary>
        public static Visibility GetNegateVisibility(this bool value, Visibility visible = Visibility.Visible, Visibility hidden = Visibility.Hidden) =>
            value ? hidden : visible;
    }
}
