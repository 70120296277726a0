using System.IO;
using System.Windows;
using Catel.IoC;
using Catel.Logging;
using Orchestra.Services;
using Orchestra.Views;
using Serilog;
using Valmetra.Photo3DStudio.Services.DefaultServicesImplementations;
using Log = Serilog.Log;

namespace Valmetra.Photo3DStudio
{
    /// <summary>
    /// The program's entry point: sets up logging, then lets Orchestra's shell service run the
    /// start-up hooks, the splash screen and the shell.
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(Catel.IO.Path.GetApplicationDataDirectory(), "Logs", "log.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            LogManager.AddListener(new SerilogListener());

            // The shell's parts, whose types load WPF; the other start-up services are registered
            // when the assembly loads.
            var serviceLocator = ServiceLocator.Default;
            serviceLocator.RegisterType<IRibbonService, RibbonService>();
            serviceLocator.RegisterType<ISplashScreenService, CustomSplashScreenService>();

            await serviceLocator.ResolveType<IShellService>().CreateAsync<ShellWindow>();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.CloseAndFlush();

            base.OnExit(e);
        }
    }
}
