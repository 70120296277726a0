/*
 * Runs a handler on only the first Loaded event of a Catel user control; the wrapper unsubscribes
 * itself before calling the handler, so later loads do not run it again.
 */
using System.Windows;
using Catel;
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Utility.Extensions
{
    public static class UserControlExtensions
    {
        public static void OnLoadedOnce(this UserControl control, RoutedEventHandler onLoaded)
        {
            Argument.IsNotNull(() => control);
            Argument.IsNotNull(() => onLoaded);

            RoutedEventHandler? handler = null;
            handler = (sender, e) =>
            {
                control.Loaded -= handler;

                onLoaded(sender, e);
            };
            control.Loaded += handler;
        }
    }
}
