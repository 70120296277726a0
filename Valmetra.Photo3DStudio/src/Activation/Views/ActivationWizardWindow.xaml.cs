using System.Windows;
using System.Windows.Controls;
using Catel.Windows;
using Valmetra.Photo3DStudio.Activation.ViewModels;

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

        /// <summary>
        /// A PasswordBox does not bind its password, so it is handed to the view model here.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ActivationWizardViewModel)ViewModel).Password = ((PasswordBox)sender).Password;
        }
    }
}
