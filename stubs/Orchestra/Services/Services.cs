// Stand-in for Orchestra's service contracts (the package is not served); the program supplies
// the about info, splash screen, ribbon and start-up hooks.
using System.Threading.Tasks;
using System.Windows;
using Orchestra.Models;

namespace Orchestra.Services
{
    public interface IAboutInfoService
    {
        AboutInfo GetAboutInfo();
    }

    public interface ISplashScreenService
    {
        Window CreateSplashScreen();
    }

    /// <summary>The parts of the shell: the ribbon on top, the main view and the status bar below.</summary>
    public interface IRibbonService
    {
        FrameworkElement GetRibbon();

        FrameworkElement GetMainView();

        FrameworkElement GetStatusBar();
    }

    /// <summary>Start-up hooks, run by <see cref="IShellService"/> in the order declared here.</summary>
    public interface IApplicationInitializationService
    {
        Task InitializeBeforeShowingSplashScreenAsync();

        Task InitializeBeforeCreatingShellAsync();

        Task InitializeAfterShowingShellAsync();
    }
}
