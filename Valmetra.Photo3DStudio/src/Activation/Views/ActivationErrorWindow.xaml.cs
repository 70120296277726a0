/*
 * Code-behind for the activation error window, a Catel data window with a Close-mode button set
 * and inline info-bar messages.
 */
using Catel.Windows;

namespace Valmetra.Photo3DStudio.Activation.Views
{
    /// <summary>
    /// Interaction logic for ActivationErrorWindow.xaml
    /// </summary>
    public partial class ActivationErrorWindow
    {
        public ActivationErrorWindow()
            : base( mode: DataWindowMode.Close, infoBarMessageControlGenerationMode: InfoBarMessageControlGenerationMode.Inline)
        {
            this.InitializeComponent();
        }
    }
}
