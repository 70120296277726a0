/*
 * Code-behind of the original images profile view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class OriginalImagesExportProfileView : Catel.Windows.Controls.UserControl
    {
        public OriginalImagesExportProfileView()
        {
            InitializeComponent();
        }
    }
}
