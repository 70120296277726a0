/*
 * Code-behind for a data window that only loads its markup-defined content.
 */
using Catel.Windows;

namespace Valmetra.Photo3DStudio.Core.Views
{
    public partial class UpdateAppFinishedDialogWindow : DataWindow
    {
        public UpdateAppFinishedDialogWindow()
        {
            InitializeComponent();
        }
    }
}
