/*
 * Carries Lantelin commands and messages over a connected TCP client. StartListening starts a loop
 * that reads up to 256 bytes at a time, decodes them as ASCII and feeds each character to a parser
 * that collects the text between MessageBegin and MessageEnd. Whether the loop ends by
 * cancellation, a closed connection or an exception, its continuation logs any exception and
 * disposes the transport. SendCommand writes the framed command synchronously on the caller's
 * thread, outside the listening loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    public class LantelinNetworkMessagesTransport : LantelinMessagesTransport
    {
        private readonly TcpClient _tcpClient;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly StringBuilder _receiveMessageBuffer;
        private readonly NetworkStream _networkStream;

        /// <summary>
        /// True between a MessageBegin and the next MessageEnd; it and the buffer are changed only
        /// from the listening loop through ProcessReceivedCharacter.
        /// </summary>
        private bool _isReadingMessage;

        public LantelinNetworkMessagesTransport(TcpClient tcpClient)
        {
            _tcpClient = tcpClient;
            _networkStream = tcpClient.GetStream();
            _cancellationTokenSource = new CancellationTokenSource();
            _receiveMessageBuffer = new StringBuilder();
        }

        public override string ConnectionInfo
        {
            get
            {
                var endPoint = (IPEndPoint)_tcpClient.Client.RemoteEndPoint!;
                return $"{endPoint.Address}:{endPoint.Port}";
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Cancelling first stops the loop at its next check, and disposing the client closes
            // the stream, so a read that is still waiting also ends.
            _cancellationTokenSource.Cancel();
            _tcpClient.Dispose();
        }

        internal override void SendCommand(string command)
        {
            Log.Information("Sending message {Message}", command);
            // For the command CancelRotation the bytes written are the ASCII form of
            // #CancelRotation.; the ASCII encoding writes any character outside ASCII as '?'.
            var bytes = Encoding.ASCII.GetBytes($"{CommandBegin}{command}{CommandEnd}");
            _tcpClient.GetStream().Write(bytes, 0, bytes.Length);
        }

        internal override void StartListening()
        {
            // Checked again here because the connection may have dropped after the constructor
            // obtained the stream.
            if (!_tcpClient.Connected)
                throw new ArgumentException("TCP client must be connected");

            // StartNew with an async lambda returns a Task of Task; Unwrap makes the continuation
            // wait for the whole loop rather than only up to its first await.
            Task.Factory.StartNew(async () =>
                {
                    var bytesBuffer = new byte[256];
                    var charsBuffer = new char[256];
                    while (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        // Passing the token lets Dispose interrupt a read that is waiting for
                        // data.
                        var bytesRead = await _networkStream.ReadAsync(bytesBuffer, 0, bytesBuffer.Length, _cancellationTokenSource.Token).ConfigureAwait(false);
                        // Throwing rather than breaking makes the task end as cancelled, and a
                        // cancelled task has a null Exception, so the continuation logs nothing
                        // and only disposes.
                        _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                        // A zero-byte read means the peer closed the connection; the loop
                        // ends so the transport is disposed.
                        if (bytesRead == 0)
                        {
                            break;
                        }

                        // NOTE: for non-ASCII, would have to use Encoding.GetDecoder
                        Encoding.ASCII.GetChars(bytesBuffer, 0, bytesRead, charsBuffer, 0);

                        // Only the first bytesRead characters are fresh; ASCII decoding gives one
                        // char per byte, so the two counts match.
                        for (var i = 0; i < bytesRead; i++)
                        {
                            ProcessReceivedCharacter(charsBuffer[i]);
                        }
                    }
                }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current)
                .Unwrap()
                .ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        Log.Warning(task.Exception, "TCP listener in {LantelinNetworkMessagesTransport} thrown an exception", this);
                    }

                    Dispose();
                });
        }

        private void ProcessReceivedCharacter(char ch)
        {
            // Example: receiving x[Steps:5]y raises x and y as outside characters one at a time,
            // and Steps:5 as one message.
            switch (ch)
            {
                // A new MessageBegin discards any unfinished text, so a frame that lost its
                // MessageEnd is not carried into the next message.
                case MessageBegin:
                    // NOTE: this doesn't seem to work with firmware.
                    //       However, not clearing doesn't seem to cause any problems.
                    _receiveMessageBuffer.Clear();
                    _isReadingMessage = true;
                    break;
                case MessageEnd:
                    // A MessageEnd with no open frame is dropped and reported nowhere.
                    if (!_isReadingMessage)
                        break;

                    // Handlers run synchronously on the listening thread, so reading pauses until
                    // they return, and an exception from a handler ends the loop and disposes the
                    // transport.
                    RaiseMessageReceived(_receiveMessageBuffer.ToString());
                    _isReadingMessage = false;
                    break;
                case '\0': // NOTE: '\0' is array filler, ignore it
                    break;
                default:
                    // Outside a frame every character, including carriage returns and line feeds,
                    // goes to the outside-character event.
                    if (_isReadingMessage)
                    {
                        _receiveMessageBuffer.Append(ch);
                    }
                    else
                        RaiseCharacterOutsideOfMessageReceived(ch);

                    break;
            }
        }
    }
}
