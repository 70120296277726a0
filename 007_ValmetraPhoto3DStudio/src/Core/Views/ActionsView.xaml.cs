using System.Windows;
using Valmetra.Photo3DStudio.Core.ViewModels;

namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// The turntable and crane actions of the ribbon.
    /// </summary>
    public partial class ActionsView : Catel.Windows.Controls.UserControl
    {
        public ActionsView()
        {
            InitializeComponent();
        }

        private void OnManualRotationPressed(object sender, RoutedEventArgs e)
        {
            var clockwise = (bool)((FrameworkElement)sender).Tag;
            if (ViewModel is ActionsViewModel viewModel && viewModel.RequestStartManualRotation.CanExecute(clockwise))
            {
                viewModel.RequestStartManualRotation.Execute(clockwise);
            }
        }

        private void OnManualRotationReleased(object sender, RoutedEventArgs e)
        {
            if (ViewModel is ActionsViewModel viewModel && viewModel.RequestStopManualRotation.CanExecute())
            {
                viewModel.RequestStopManualRotation.Execute();
            }
        }

        private void OnArmSliderDragStarted(object sender, RoutedEventArgs e)
        {
            if (ViewModel is ActionsViewModel viewModel)
            {
                viewModel.ArmSliderBusy = true;
            }
        }

        private void OnArmSliderDragCompleted(object sender, RoutedEventArgs e)
        {
            if (ViewModel is ActionsViewModel viewModel)
            {
                viewModel.ArmSliderBusy = false;
            }
        }
    }
}
