/*
 * Code-behind of the processed images profile view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class ProcessedImagesExportProfileView : Catel.Windows.Controls.UserControl
    {
        public ProcessedImagesExportProfileView()
        {
            InitializeComponent();
        }
    }
}
