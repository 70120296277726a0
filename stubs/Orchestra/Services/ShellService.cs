// Stand-in for Orchestra's shell service (the package is not served): runs the program's start-up
// hooks in order around the splash screen and the shell window, whose content comes from
// IRibbonService (ribbon on top, main view, status bar below).
using System.Threading.Tasks;
using System.Windows;
using Catel.IoC;
using Orchestra.Services.Extensions;

namespace Orchestra.Services
{
    public interface IShellService
    {
        Window Shell { get; }

        /// <summary>Starts the program: hooks, splash screen, then the shell window of type <typeparamref name="TShell"/>.</summary>
        Task<TShell> CreateAsync<TShell>() where TShell : Window;
    }

    public class ShellService : IShellService
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly ITypeFactory _typeFactory;

        public ShellService(IServiceLocator serviceLocator, ITypeFactory typeFactory)
        {
            _serviceLocator = serviceLocator;
            _typeFactory = typeFactory;
        }

        public Window Shell { get; private set; }

        public async Task<TShell> CreateAsync<TShell>() where TShell : Window
        {
            var initializationService = _serviceLocator.ResolveType<IApplicationInitializationService>();
            await initializationService.InitializeBeforeShowingSplashScreenAsync();

            Window splashScreen = _serviceLocator.IsTypeRegistered<ISplashScreenService>()
                ? _serviceLocator.ResolveType<ISplashScreenService>().CreateSplashScreen()
                : null;
            splashScreen?.Show();
            try
            {
                await initializationService.InitializeBeforeCreatingShellAsync();

                var shell = _typeFactory.CreateInstance<TShell>();
                shell.Content = _serviceLocator.ResolveType<IRibbonService>().CreateShellContent();
                if (_serviceLocator.IsTypeRegistered<IAboutInfoService>())
                {
                    shell.Title = _serviceLocator.ResolveType<IAboutInfoService>().GetAboutInfo().DisplayName;
                }

                Shell = shell;

                if (Application.Current != null)
                {
                    Application.Current.MainWindow = shell;
                }

                // The shell shows before the splash screen closes, so the application always has
                // a window open.
                shell.Show();
                splashScreen?.Close();
                splashScreen = null;

                await initializationService.InitializeAfterShowingShellAsync();
                return shell;
            }
            finally
            {
                splashScreen?.Close();
            }
        }
    }
}
