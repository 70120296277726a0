/*
 * Code-behind of the camera control document view; it only loads its XAML.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    public partial class CameraControlDockableDocumentView : UserControl
    {
        public CameraControlDockableDocumentView()
        {
            InitializeComponent();
        }
    }
}
