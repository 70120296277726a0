/*
 * Code-behind of the video export profile view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class PhotoSetToVideoExportProfileView : Catel.Windows.Controls.UserControl
    {
        public PhotoSetToVideoExportProfileView()
        {
            InitializeComponent();
        }
    }
}
