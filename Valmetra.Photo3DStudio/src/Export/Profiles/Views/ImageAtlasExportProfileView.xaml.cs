/*
 * Code-behind of the image atlas profile view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class ImageAtlasExportProfileView : Catel.Windows.Controls.UserControl
    {
        public ImageAtlasExportProfileView()
        {
            InitializeComponent();
        }
    }
}
