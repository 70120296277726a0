/*
 * Subclasses add their components through InitializeComponents, and Initialize runs the subclass's
 * OnInitializing after checking that the API is not disposed. Callers then find a component by
 * interface through GetComponent or HasComponent. Dispose runs Dispose(true) first, then disposes
 * each registered component that implements IDisposable, logging any errors instead of throwing
 * them, and raises Disposed last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.Common
{
    /// <summary>
    /// Base of the device APIs: holds the components registered during initialisation and finds
    /// them by the interface asked for.
    /// </summary>
    public abstract class ComponentBasedDeviceApiBase : IComponentBasedDeviceApi
    {
        /// <summary>
        /// Every read and write locks on this list itself.
        /// </summary>
        private readonly List<IDeviceApiComponent> _components = new List<IDeviceApiComponent>();

        public event TypedEventHandler<IDisposableExtended> Disposed;

        public bool IsDisposed { get; private set; }

        public Task Initialize()
        {
            this.ThrowIfDisposed();
            return OnInitializing();
        }

        public T GetComponent<T>() where T : class
        {
            lock (_components)
            {
                // Returns the first component assignable to T in the order they were registered.
                // If two components implement T, the one added earlier wins; if none does, the
                // result is null.
                return _components.OfType<T>().FirstOrDefault();
            }
        }

        public bool HasComponent<T>() where T : class => GetComponent<T>() != null;

        public void Dispose()
        {
            // The API and its runner dispose each other, so a second call returns at once.
            if (IsDisposed)
            {
                return;
            }

            // Set before any cleanup, so a Dispose call that comes back from Dispose(bool) or from
            // a component stops at the guard above.
            IsDisposed = true;
            Dispose(true);

            IDisposable[] disposableComponents;
            lock (_components)
            {
                // Copied under the lock so the components are disposed outside it.
                disposableComponents = _components.OfType<IDisposable>().ToArray();
            }

            foreach (var component in disposableComponents)
            {
                component.DisposeLogErrors();
            }

            GC.SuppressFinalize(this);
            // Raised only after every component has been disposed.
            Disposed?.Invoke(this);
        }

        protected abstract Task OnInitializing();

        protected void InitializeComponents(params IDeviceApiComponent[] components)
        {
            InitializeComponents((IEnumerable<IDeviceApiComponent>)components);
        }

        protected void InitializeComponents(IEnumerable<IDeviceApiComponent> components)
        {
            lock (_components)
            {
                _components.AddRange(components);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
