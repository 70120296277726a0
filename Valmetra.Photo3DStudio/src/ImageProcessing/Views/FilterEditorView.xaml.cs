/*
 * Code-behind for the filter editor view; the constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views
{
    /// <summary>
    ///     Interaction logic for view.
    /// </summary>
    public partial class FilterEditorView : UserControl
    {
        public FilterEditorView()
        {
            this.InitializeComponent();
        }
    }
}
