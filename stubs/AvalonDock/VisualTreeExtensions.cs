// Stand-in for AvalonDock's visual-tree helper in AvalonDock.Controls (the package is not served;
// no docking library is): FindVisualChildren walks every descendant of an element.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AvalonDock.Controls
{
    public static class VisualTreeExtensions
    {
        /// <summary>All visual descendants of <paramref name="parent"/> of type <typeparamref name="T"/>, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    yield return match;
                }

                foreach (T descendant in child.FindVisualChildren<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
