using System;
using Serilog;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    /// <summary>
    /// Represents an abstract channel in which to send commands to a turntable.
    /// </summary>
    public abstract class LegacyLantelinMessagesTransport : IDisposableExtended
    {
        /// <summary>
        /// The character used to mark the beginning of a command.
        /// </summary>
        public const char CommandBegin = '#';

        /// <summary>
        /// The character used to mark the end of a command.
        /// </summary>
        public const char CommandEnd = '.';

        /// <summary>
        /// Information about the endpoint of the underlying connection.
        /// </summary>
        public abstract string ConnectionInfo { get; }

        /// <summary>
        /// Sends a command string to the turntable.
        /// </summary>
        /// <param name="command">The command string to send.</param>
        public abstract void SendCommand(string command);

        /// <summary>
        /// Starts listening to incoming messages.
        /// </summary>
        /// 
        /// The method should be idempotent, so that it can be called multiple times while executing only one listening.
        /// Implementation is not required to be thread-safe.
        public abstract void StartListening();

        /// <summary>
        /// Signals when a complete message has been received.
        /// </summary>
        /// 
        /// A complete message is a string that starts with <see cref="CommandBegin"/> and
        /// ends with <see cref="CommandEnd"/>.
        public event TypedEventHandler<LegacyLantelinMessagesTransport, string> MessageReceived;

        /// <inheritdoc/>
        public event TypedEventHandler<IDisposableExtended> Disposed;

        /// <inheritdoc/>
        public bool IsDisposed { get; private set; }

        /// <inheritdoc/>
        public void Dispose()
        {
            // A second call returns at once, so Dispose(bool), logging and the Disposed event run
            // at most once per instance.
            if (IsDisposed)
            {
                return;
            }

            // The flag is set before the overridable cleanup runs, so a reentrant Dispose from a
            // Disposed handler or from an owner returns immediately instead of looping.
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
            // Logging and the event come after the subclass cleanup, so subscribers see the
            // transport already released.
            Log.Information("Disposed messages transport {Transport}", this);
            Disposed?.Invoke(this);
        }

        /// <summary>
        /// Performs actual work of freeing resources acquired during the lifetime of object.
        /// </summary>
        /// <param name="disposing">
        /// A value that specifies if managed resources should be freed as well.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Raises the <see cref="MessageReceived"/> event safely by performing a simple nullness check
        /// before invocation.
        /// </summary>
        /// <param name="message">The message received.</param>
        protected void RaiseMessageReceived(string message)
        {
            // Subscribers run synchronously on whatever thread the subclass uses to deliver
            // messages; an exception thrown by a handler propagates back into that caller.
            MessageReceived?.Invoke(this, message);
        }

        /// <summary>
        /// Performs a check whether the object is disposed, and throws a respective <see cref="ObjectDisposedException"/>
        /// if it is.
        /// </summary>
        protected void ThrowIfDisposed()
        {
            // Uses ToString as the object name so the exception message identifies which transport
            // was used after disposal.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(ToString());
            }
        }
    }

}
