namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Views
{
    /// <summary>
    /// One quick export profile as a button that runs its export.
    /// </summary>
    public partial class QuickExportProfileCompactEntryView : Catel.Windows.Controls.UserControl
    {
        public QuickExportProfileCompactEntryView()
        {
            InitializeComponent();
        }
    }
}
