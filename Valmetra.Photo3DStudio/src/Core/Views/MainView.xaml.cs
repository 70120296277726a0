using System.Windows.Input;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// The open projects as tabs, the side panels and the welcome screen; key presses go to the
    /// keyboard control service first.
    /// </summary>
    public partial class MainView : Catel.Windows.Controls.UserControl
    {
        private readonly IKeyboardControlService _keyboardControlService;

        public MainView(IKeyboardControlService keyboardControlService)
        {
            _keyboardControlService = keyboardControlService;

            InitializeComponent();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            e.Handled |= _keyboardControlService.HandlePreviewKeyDown(e);

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            e.Handled |= _keyboardControlService.HandlePreviewKeyUp(e);

            base.OnPreviewKeyUp(e);
        }
    }
}
