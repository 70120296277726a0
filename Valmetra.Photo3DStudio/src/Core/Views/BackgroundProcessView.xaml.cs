/*
 * Code-behind of the background process view; it only loads its XAML.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.Views
{
    public partial class BackgroundProcessView : UserControl
    {
        public BackgroundProcessView()
        {
            InitializeComponent();
        }
    }
}
