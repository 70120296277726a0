/*
 * Code-behind of the cloud export profile view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class PhotoSetToCloudExportProfileView : Catel.Windows.Controls.UserControl
    {
        public PhotoSetToCloudExportProfileView()
        {
            InitializeComponent();
        }
    }
}
