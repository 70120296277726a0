/*
 * Code-behind of a Catel user control that only loads its XAML.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.CameraControl.Views
{
    public partial class CameraView : UserControl
    {
        public CameraView()
        {
            InitializeComponent();
        }
    }
}
