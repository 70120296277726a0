using Catel.Windows.Controls;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    /// <summary>
    /// Interaction logic for VideoView.xaml
    /// </summary>
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once RedundantExtendsListEntry
    public partial class VideoView : UserControl
    {
        /// <summary>
        /// The view has no behaviour beyond loading its XAML, which is an empty grid.
        /// </summary>
        public VideoView()
        {
            InitializeComponent();
        }
    }
}
