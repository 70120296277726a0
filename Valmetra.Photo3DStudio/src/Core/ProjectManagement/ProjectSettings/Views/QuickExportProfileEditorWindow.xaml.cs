using Catel.Windows;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Views
{
    /// <summary>
    /// Edits one quick export profile; OK keeps the changes, Cancel drops them.
    /// </summary>
    public partial class QuickExportProfileEditorWindow : DataWindow
    {
        public QuickExportProfileEditorWindow()
        {
            InitializeComponent();
        }
    }
}
