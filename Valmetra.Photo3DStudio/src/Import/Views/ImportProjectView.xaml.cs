/*
 * Code-behind for the import project view; its constructor only loads the layout defined in markup
 * through InitializeComponent.
 */
namespace Valmetra.Photo3DStudio.Import.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ImportProjectView.xaml
    /// </summary>
    public partial class ImportProjectView : Catel.Windows.Controls.UserControl
    {
        public ImportProjectView()
        {
            InitializeComponent();
        }
    }
}
