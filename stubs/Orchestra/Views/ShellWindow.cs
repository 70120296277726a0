// Stand-in for Orchestra's ribbon shell window (the package is not served; no ribbon library
// is): a plain WPF window whose content the shell service builds from IRibbonService.
using System.Windows;

namespace Orchestra.Views
{
    public class ShellWindow : Window
    {
        public ShellWindow()
        {
            Width = 1280;
            Height = 800;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowState = WindowState.Maximized;
        }
    }
}
