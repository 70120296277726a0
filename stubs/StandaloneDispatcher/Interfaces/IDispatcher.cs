// Stand-in for StandaloneDispatcher's IDispatcher (the package is not served).
using System;
using System.Threading.Tasks;

namespace StandaloneDispatcher.Interfaces
{
    /// <summary>Runs the given calls one after another on the dispatcher's own thread.</summary>
    public interface IDispatcher
    {
        Task InvokeAsync(Action action);

        Task<T> InvokeAsync<T>(Func<T> func);
    }
}
