namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// Device states, the running background process and the application update.
    /// </summary>
    public partial class StatusBarView : Catel.Windows.Controls.UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
