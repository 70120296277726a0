// Stand-in for Orchestra's service registration (the package is not served): when the assembly
// loads, the shell service is registered in Catel's default service locator; the program
// registers its start-up hooks, splash screen, ribbon and about info.
using System.Runtime.CompilerServices;
using Catel.IoC;
using Orchestra.Services;

namespace Orchestra
{
    internal static class ModuleInitializer
    {
#pragma warning disable CA2255 // A library registering its services on load, as the replaced package does.
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            ServiceLocator.Default.RegisterTypeIfNotYetRegistered<IShellService, ShellService>();
        }
    }
}
