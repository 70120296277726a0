/*
 * Code-behind of the photo shooting background process view; it only loads its XAML.
 */
using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.Views
{
    public partial class PhotoShootingBackgroundProcessView : UserControl
    {
        public PhotoShootingBackgroundProcessView()
        {
            InitializeComponent();
        }
    }
}
