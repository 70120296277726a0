/*
 * Code-behind for the settings window, a Catel data window whose only work here is loading its
 * XAML layout.
 */
using Catel.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Valmetra.Photo3DStudio.Configuration.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class SettingsWindow : DataWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
