using System.IO.Abstractions;
using System.Runtime.CompilerServices;
using Catel.IoC;
using Catel.MVVM;
using Orchestra.Services;
using Valmetra.Photo3DStudio.Services.DefaultServicesImplementations;

namespace Valmetra.Photo3DStudio
{
    /// <summary>
    /// Registers, when the assembly loads, the start-up services that
    /// <see cref="ApplicationInitializationService"/> does not register itself; the shell's views
    /// are registered by <see cref="App"/>.
    /// </summary>
    internal static class ModuleInitializer
    {
#pragma warning disable CA2255 // The program registers its start-up services on load.
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            var serviceLocator = ServiceLocator.Default;

            serviceLocator.RegisterType<IApplicationInitializationService, ApplicationInitializationService>();
            serviceLocator.RegisterType<IAboutInfoService, CustomAboutInfoService>();
            serviceLocator.RegisterType<IViewModelFactory, CustomViewModelFactory>();
            serviceLocator.RegisterType<IFileSystem, FileSystem>();
        }
    }
}
