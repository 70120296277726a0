using Catel.Windows;

namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// Asks whether to install the available update (OK installs it), with its release notes.
    /// </summary>
    public partial class UpdateAppDialogWindow : DataWindow
    {
        public UpdateAppDialogWindow()
        {
            InitializeComponent();
        }
    }
}
