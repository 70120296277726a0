using Catel.Windows;

namespace Valmetra.Photo3DStudio.Activation.Views
{
    /// <summary>
    /// Interaction logic for ActivationWizardWindow.xaml
    /// </summary>
    public partial class ActivationWizardWindow
    {
        /// <summary>
        /// Close mode gives the wizard a single close button, and info bar messages appear inline.
        /// </summary>
        public ActivationWizardWindow()
            : base(mode: DataWindowMode.Close, infoBarMessageControlGenerationMode: InfoBarMessageControlGenerationMode.Inline)
        {
            this.InitializeComponent();
        }
    }
}
