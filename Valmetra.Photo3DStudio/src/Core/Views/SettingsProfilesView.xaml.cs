namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// Saves the active project's settings under a profile name, or loads a saved profile into it.
    /// </summary>
    public partial class SettingsProfilesView : Catel.Windows.Controls.UserControl
    {
        public SettingsProfilesView()
        {
            InitializeComponent();
        }
    }
}
