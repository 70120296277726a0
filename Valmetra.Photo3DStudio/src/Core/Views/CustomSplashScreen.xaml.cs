using System.Windows;

namespace Valmetra.Photo3DStudio.Core.Views
{
    /// <summary>
    /// The window shown while the program starts.
    /// </summary>
    public partial class CustomSplashScreen : Window
    {
        public CustomSplashScreen()
        {
            InitializeComponent();
        }
    }
}
