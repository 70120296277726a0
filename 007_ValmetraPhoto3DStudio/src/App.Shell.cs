using Catel.IoC;
using Orchestra.Services;
using Valmetra.Photo3DStudio.Services.DefaultServicesImplementations;

namespace Valmetra.Photo3DStudio
{
    public partial class App
    {
        /// <summary>
        /// The parts of the shell, registered at the start only: their types load WPF.
        /// </summary>
        partial void RegisterShellParts(IServiceLocator serviceLocator)
        {
            serviceLocator.RegisterType<IRibbonService, RibbonService>();
            serviceLocator.RegisterType<ISplashScreenService, CustomSplashScreenService>();
        }
    }
}
