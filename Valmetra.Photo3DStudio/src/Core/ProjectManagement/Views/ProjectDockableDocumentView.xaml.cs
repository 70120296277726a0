namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    /// <summary>
    /// The content of a project's tab: the project view of the document's project.
    /// </summary>
    public partial class ProjectDockableDocumentView : Catel.Windows.Controls.UserControl
    {
        public ProjectDockableDocumentView()
        {
            InitializeComponent();
        }
    }
}
