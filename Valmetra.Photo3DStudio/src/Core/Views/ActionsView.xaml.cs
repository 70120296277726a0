/*
 * Code-behind of a Catel user control; it only loads its XAML.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.Views
{
    public partial class ActionsView : UserControl
    {
        public ActionsView()
        {
            InitializeComponent();
        }
    }
}
