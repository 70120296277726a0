namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// The installed licence: account, plan, expiry and this machine's id.
    /// </summary>
    public partial class LicenseView : Catel.Windows.Controls.UserControl
    {
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
