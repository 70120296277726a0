// Stand-in for Orc.ProjectManagement's service registration (the package is not served): when
// the assembly loads, the project manager is registered in Catel's default service locator; the
// program registers the reader, writer, validator, initializer and configuration it uses.
using System.Runtime.CompilerServices;
using Catel.IoC;

namespace Orc.ProjectManagement
{
    internal static class ModuleInitializer
    {
#pragma warning disable CA2255 // A library registering its services on load, as the replaced package does.
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            ServiceLocator.Default.RegisterTypeIfNotYetRegistered<IProjectManager, ProjectManager>();
        }
    }
}
