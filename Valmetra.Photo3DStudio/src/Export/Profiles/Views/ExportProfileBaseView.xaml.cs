/*
 * Code-behind of the export profile base view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class ExportProfileBaseView : Catel.Windows.Controls.UserControl
    {
        public ExportProfileBaseView()
        {
            InitializeComponent();
        }
    }
}
