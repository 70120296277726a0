/*
 * Code-behind of the project export view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class ExportProjectView : Catel.Windows.Controls.UserControl
    {
        public ExportProjectView()
        {
            InitializeComponent();
        }
    }
}
