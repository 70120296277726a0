using System;

namespace Valmetra.Photo3DStudio.Common.Interfaces
{
    /// <summary>
    /// A disposable object that tells whether it is disposed and raises an event once it is.
    /// </summary>
    public interface IDisposableExtended : IDisposable
    {
        bool IsDisposed { get; }

        event TypedEventHandler<IDisposableExtended> Disposed;
    }
}
