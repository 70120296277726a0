/*
 * Code-behind for a Catel user control that only loads its XAML; InitializeComponent builds the
 * content defined in the markup.
 */
using System.Windows.Controls;

using Valmetra.Photo3DStudio.Localization.ViewModels;
using Catel.MVVM;

namespace Valmetra.Photo3DStudio.Localization.Views
{
    /// <summary>
    /// Interaction logic for LocalizedEnumFieldView.xaml
    /// </summary>
    public partial class LocalizedEnumFieldView : Catel.Windows.Controls.UserControl
    {
        public LocalizedEnumFieldView()
        {
            this.InitializeComponent();
        }
    }


}
