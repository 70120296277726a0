/*
 * Code-behind of the turntable settings panel; it only loads its XAML.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Views
{
    public partial class TurntableSettingsGroupView : UserControl
    {
        public TurntableSettingsGroupView()
        {
            InitializeComponent();
        }
    }
}
