/*
 * Code-behind of the HTML player profile view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class HtmlPlayerExportProfileView : Catel.Windows.Controls.UserControl
    {
        public HtmlPlayerExportProfileView()
        {
            InitializeComponent();
        }
    }
}
