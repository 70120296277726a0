/*
 * Base for the character channels to the turntable. The derived transports shown frame outgoing
 * commands between CommandBegin and CommandEnd, report text framed by MessageBegin and MessageEnd
 * through MessageReceived, and pass every other character to CharacterOutsideOfMessageReceived.
 * Dispose does its work at most once: the derived class releases its channel in Dispose(bool),
 * then Disposed fires.
 */
using System;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    public abstract class LantelinMessagesTransport : IDisposableExtended
    {
        public const char CommandBegin = '#';
        public const char CommandEnd = '.';

        public const char MessageBegin = '[';
        public const char MessageEnd = ']';

        public event TypedEventHandler<LantelinMessagesTransport, char>? CharacterOutsideOfMessageReceived;

        public event TypedEventHandler<LantelinMessagesTransport, string>? MessageReceived;

        public abstract string ConnectionInfo { get; }

        public event TypedEventHandler<IDisposableExtended>? Disposed;

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // The flag is set before Dispose(bool) runs, so a call that comes back into Dispose
            // during disposal, such as from a port's Disposed event or a listener continuation,
            // returns here instead of repeating the work.
            if (IsDisposed)
                return;

            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
            Log.Information("Disposed messages transport {Transport}", this);
            Disposed?.Invoke(this);
        }

        internal abstract void SendCommand(string command);

        internal abstract void StartListening();

        protected virtual void Dispose(bool disposing)
        {
        }

        protected void RaiseCharacterOutsideOfMessageReceived(char ch) => CharacterOutsideOfMessageReceived?.Invoke(this, ch);

        protected void RaiseMessageReceived(string message) => MessageReceived?.Invoke(this, message);

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(ToString());
            }
        }
    }
}
