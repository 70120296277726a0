/*
 * Code-behind for a data window built in OK/Cancel mode, which supplies those buttons.
 */
using Catel.Windows;

namespace Valmetra.Photo3DStudio.Core.Views
{
    public partial class WiFiSetupWindow : DataWindow
    {
        public WiFiSetupWindow()
            : base(DataWindowMode.OkCancel)
        {
            InitializeComponent();
        }
    }
}
