/*
 * Code-behind for a Catel user control whose constructor only loads its XAML-defined content.
 */
using Catel.Windows.Controls;
using System.Windows;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    public partial class AvalonDockHeaderView : UserControl
    {
        public AvalonDockHeaderView()
        {
            InitializeComponent();  
        }
    }
}
