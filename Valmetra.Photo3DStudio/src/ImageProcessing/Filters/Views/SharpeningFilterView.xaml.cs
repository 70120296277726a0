using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Views
{
    public partial class SharpeningFilterView : UserControl
    {
        /// <summary>
        /// Loads this view's XAML markup; its named controls are null until then.
        /// </summary>
        public SharpeningFilterView()
        {
            InitializeComponent();
        }
    }
}
