// Stand-in for Orchestra's ApplicationInitializationServiceBase (the package is not served): the
// start-up hooks, empty unless overridden; logging is set up before the splash screen shows.
using System.Threading.Tasks;
using Orchestra.Services;

namespace Orchestra
{
    public abstract class ApplicationInitializationServiceBase : IApplicationInitializationService
    {
        public virtual Task InitializeBeforeShowingSplashScreenAsync()
        {
            InitializeLogging();
            return Task.CompletedTask;
        }

        public virtual Task InitializeBeforeCreatingShellAsync() => Task.CompletedTask;

        public virtual Task InitializeAfterShowingShellAsync() => Task.CompletedTask;

        /// <summary>Sets up logging; this stand-in has no logging of its own to set up.</summary>
        protected virtual void InitializeLogging()
        {
        }
    }
}
