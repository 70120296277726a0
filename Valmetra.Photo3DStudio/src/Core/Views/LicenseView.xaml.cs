using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// The licence details of <see cref="ViewModels.LicenseViewModel"/>.
    /// </summary>
    public partial class LicenseView : UserControl
    {
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
