using System.Windows;
using Catel.IoC;
using Catel.MVVM;

namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// The ribbon in plain WPF: a toolbar button per application command, the actions panel and
    /// the backstage pages.
    /// </summary>
    public partial class RibbonView : Catel.Windows.Controls.UserControl
    {
        public RibbonView()
        {
            InitializeComponent();
        }

        private void OnCommandButtonClick(object sender, RoutedEventArgs e)
        {
            // Commands are created after the shell shows, so each is looked up when clicked.
            var command = this.GetDependencyResolver().Resolve<ICommandManager>().GetCommand((string)((FrameworkElement)sender).Tag);
            if (command?.CanExecute(null) == true)
            {
                command.Execute(null);
            }
        }
    }
}
