/*
 * Code-behind of the resolution picker view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class ExportResolutionPickerView : Catel.Windows.Controls.UserControl
    {
        public ExportResolutionPickerView()
        {
            InitializeComponent();
        }
    }
}
