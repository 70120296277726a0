// Stand-in for Orchestra's keyboard mappings window (the package is not served): a plain list of
// the commands and their gestures, found by the UI visualizer from its view model's name.
using System.Windows.Controls;
using System.Windows.Data;
using Catel.Windows;
using Orchestra.ViewModels;

namespace Orchestra.Views
{
    public class KeyboardMappingsCustomizationWindow : DataWindow
    {
        public KeyboardMappingsCustomizationWindow()
            : base(DataWindowMode.Close)
        {
            var gridView = new GridView();
            gridView.Columns.Add(new GridViewColumn { Header = "Command", DisplayMemberBinding = new Binding(nameof(KeyboardMapping.CommandName)) });
            gridView.Columns.Add(new GridViewColumn { Header = "Shortcut", DisplayMemberBinding = new Binding(nameof(KeyboardMapping.InputGesture)) });
            var list = new ListView { View = gridView, MinWidth = 400, MaxHeight = 600 };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(KeyboardMappingsCustomizationViewModel.Mappings)));
            Content = list;
        }
    }
}
