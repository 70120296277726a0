// Stand-in for Orchestra's shell layout (the package is not served; no ribbon library is): the
// ribbon, main view and status bar stacked in a plain DockPanel.
using System.Windows;
using System.Windows.Controls;

namespace Orchestra.Services.Extensions
{
    public static class RibbonServiceExtensions
    {
        /// <summary>The ribbon docked on top, the status bar at the bottom and the main view filling the rest.</summary>
        public static FrameworkElement CreateShellContent(this IRibbonService ribbonService)
        {
            var panel = new DockPanel { LastChildFill = true };
            AddDocked(panel, ribbonService.GetRibbon(), Dock.Top);
            AddDocked(panel, ribbonService.GetStatusBar(), Dock.Bottom);
            FrameworkElement mainView = ribbonService.GetMainView();
            if (mainView != null)
            {
                panel.Children.Add(mainView);
            }

            return panel;
        }

        private static void AddDocked(DockPanel panel, FrameworkElement element, Dock dock)
        {
            if (element != null)
            {
                DockPanel.SetDock(element, dock);
                panel.Children.Add(element);
            }
        }
    }
}
