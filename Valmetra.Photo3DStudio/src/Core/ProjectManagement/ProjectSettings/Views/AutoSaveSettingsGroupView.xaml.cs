/*
 * Code-behind of the auto-save settings panel; it only loads its XAML.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Views
{
    public partial class AutoSaveSettingsGroupView : UserControl
    {
        public AutoSaveSettingsGroupView()
        {
            InitializeComponent();
        }
    }
}
