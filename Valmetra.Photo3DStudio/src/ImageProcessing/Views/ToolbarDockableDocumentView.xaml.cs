/*
 * Code-behind that only loads the view's XAML content in its constructor.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views
{
    public partial class ToolbarDockableDocumentView : UserControl
    {
        public ToolbarDockableDocumentView()
        {
            InitializeComponent();
        }
    }
}
