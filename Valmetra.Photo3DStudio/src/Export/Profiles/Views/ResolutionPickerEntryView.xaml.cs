/*
 * Code-behind of one resolution picker entry view; it only loads its XAML.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.Views
{
    public partial class ResolutionPickerEntryView : Catel.Windows.Controls.UserControl
    {
        public ResolutionPickerEntryView()
        {
            InitializeComponent();
        }
    }
}
