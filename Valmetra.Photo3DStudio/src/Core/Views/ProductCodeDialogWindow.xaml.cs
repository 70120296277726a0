/*
 * Catel data window with OK and Cancel buttons whose only code loads its XAML.
 */
using Catel.Windows;

namespace Valmetra.Photo3DStudio.Core.Views
{
    public partial class ProductCodeDialogWindow : DataWindow
    {
        public ProductCodeDialogWindow()
            : base(DataWindowMode.OkCancel)
        {
            InitializeComponent();
        }
    }
}
