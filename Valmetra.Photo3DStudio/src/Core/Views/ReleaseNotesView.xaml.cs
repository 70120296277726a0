namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// The notes of each release, made from the release notes model it is given.
    /// </summary>
    public partial class ReleaseNotesView : Catel.Windows.Controls.UserControl
    {
        public ReleaseNotesView()
        {
            InitializeComponent();
        }
    }
}
