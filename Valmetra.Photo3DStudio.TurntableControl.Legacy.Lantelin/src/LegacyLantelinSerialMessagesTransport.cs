/*
 * Reads replies byte by byte from an already open serial port on a long-running task, builds
 * messages ending at a newline and raises each through the base transport. When
 * ShouldFilterOutFirstBytes is set, bytes in the startup burst are discarded until the line stays
 * quiet for FirstBytesTimeout. FilterOutFirstBytesTaskCompletionSource completes true when the
 * first kept byte arrives, or false when the watcher sees the quiet period first. A watchdog
 * disposes the transport if a message stays unterminated past MessageFinishTimeout. All three
 * tasks share one cancellation source that Dispose cancels. Disposing the port from anywhere also
 * disposes this transport.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    public sealed class LegacyLantelinSerialMessagesTransport : LegacyLantelinMessagesTransport
    {
        /// <summary>
        /// Cancelling this in Dispose stops the reader, the first-bytes watcher and the message
        /// watchdog together.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Filled by the reader with the current message's characters and cleared at each newline.
        /// </summary>
        private readonly StringBuilder _receiveMessageBuffer;
        /// <summary>
        /// Measures time since listening started or since the last discarded byte. It is never
        /// stopped, so once it passes FirstBytesTimeout, filtering ends for good.
        /// </summary>
        private readonly Stopwatch _firstBytesFilterStopwatch;
        /// <summary>
        /// Runs from a message's first character until its newline; the watchdog treats a long run
        /// as a broken message.
        /// </summary>
        private readonly Stopwatch _messageReceptionStopwatch;

        public TimeSpan FirstBytesTimeout { get; set; } = TimeSpan.FromMilliseconds(500);

        public TimeSpan MessageFinishTimeout { get; set; } = TimeSpan.FromMilliseconds(500);
        
        public LegacyLantelinSerialMessagesTransport(SerialPort serialPort)
        {
            // The port must be open before construction; a null port fails here with
            // NullReferenceException.
            if (!serialPort.IsOpen)
            {
                throw new ArgumentException("Serial port is not open.");
            }
            
            SerialPort = serialPort;

            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            _receiveMessageBuffer = new StringBuilder();
            _firstBytesFilterStopwatch = new Stopwatch();
            _messageReceptionStopwatch = new Stopwatch();
            
            // Lets outside disposal of the port tear down this transport too.
            SerialPort.Disposed += OnSerialPortDisposed;
        }

        public override string ConnectionInfo => SerialPort.PortName;
        
        public SerialPort SerialPort { get; }

        public bool ShouldFilterOutFirstBytes { get; set; }

        public TaskCompletionSource<bool> FilterOutFirstBytesTaskCompletionSource { get; private set; }

        public override string ToString()
        {
            try
            {
                return "Serial messages transport on port " + SerialPort.PortName;
            }
            catch (Exception)
            {
                return "Serial messages transport on undetermined port";
            }
        }

        public override void StartListening()
        {
            ThrowIfDisposed();

            // Recreated on each StartListening call, so it must be read after starting.
            FilterOutFirstBytesTaskCompletionSource = new TaskCompletionSource<bool>();
            
            System.Threading.CancellationToken ct = _cancellationTokenSource.Token;

            if (ShouldFilterOutFirstBytes)
            {
                Log.Information("Starting filtering first bytes watcher for crane initial info");

                // Sleeps in FirstBytesTimeout slices until a whole slice passes with no discarded
                // byte. Whichever of this watcher or the reader completes the source first decides
                // its result. On cancellation the continuation marks it canceled.
                Task.Run(async () =>
                {
                    do
                    {
                        await Task.Delay(FirstBytesTimeout, ct).ConfigureAwait(false);
                    }
                    while (_firstBytesFilterStopwatch.Elapsed <= FirstBytesTimeout);

                    FilterOutFirstBytesTaskCompletionSource.SetResult(false);
                }, _cancellationTokenSource.Token).ContinueWith(_ => FilterOutFirstBytesTaskCompletionSource.TrySetCanceled());
            }

            // Runs as a long-running task because SerialPort.ReadByte blocks; it leaves the loop
            // only through an exception or cancellation.
            Task.Factory
                .StartNew(() =>
                {
                    _firstBytesFilterStopwatch.Start();

                    do
                    {
                        ct.ThrowIfCancellationRequested();

                        // If ReadByte returns -1 at end of stream, Convert.ToByte throws
                        // OverflowException, ending the loop like any read error.
                        byte incomingByte = Convert.ToByte(SerialPort.ReadByte());
                        // Each byte becomes the char with the same code; no multi-byte text
                        // decoding is done.
                        char incomingChar = Convert.ToChar(incomingByte);

                        // Checked again after the blocking read, so a byte read after Dispose is
                        // not processed.
                        ct.ThrowIfCancellationRequested();

                        // With the 500 ms default, bytes arriving 100 ms apart from startup are
                        // all dropped, each restarting the window; the first byte after a 500 ms
                        // gap is kept.
                        if (ShouldFilterOutFirstBytes && (_firstBytesFilterStopwatch.Elapsed < FirstBytesTimeout))
                        {
                            _firstBytesFilterStopwatch.Restart();
                        }
                        else
                        {
                            // The first kept byte completes the source with true unless the
                            // watcher already completed it.
                            if (ShouldFilterOutFirstBytes && 
                                !FilterOutFirstBytesTaskCompletionSource.Task.IsCompleted)
                            {
                                FilterOutFirstBytesTaskCompletionSource.SetResult(true);
                            }

                            switch (incomingChar)
                            {
                                // Null and carriage-return bytes are skipped, so both "\n" and
                                // "\r\n" endings yield the same message.
                                case '\0':
                                    break;
                                case '\n':
                                {
                                    // A lone newline raises an empty string. The buffer and
                                    // stopwatch are reset before raising, so a slow handler cannot
                                    // trip the watchdog.
                                    string receivedMessage = _receiveMessageBuffer.ToString();
                                    _receiveMessageBuffer.Clear();
                                    _messageReceptionStopwatch.Reset();

                                    RaiseMessageReceived(receivedMessage);
                                    break;
                                }
                                case '\r':
                                    break;
                                default:
                                {
                                    _receiveMessageBuffer.Append(incomingChar);

                                    // Starting only on the first character makes the timeout cover
                                    // a whole message, not the gap between characters.
                                    if (_receiveMessageBuffer.Length == 1)
                                    {
                                        _messageReceptionStopwatch.Start();
                                    }

                                    break;
                                }
                            }
                        }
                    } while (true);
                }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current)
                .ContinueWith(task =>
                    {
                        // Cancellation through the token leaves Exception null and is not logged;
                        // in every case the transport is then disposed.
                        if (task.Exception != null)
                        {
                            Log.Warning(task.Exception, "Serial port listener in {SerialMessagesTransport} thrown an exception", this);
                        }

                        Dispose();
                    });

            // Polls every 50 ms, so a stalled message is caught up to about 50 ms after
            // MessageFinishTimeout. Cancellation ends the delay with an exception that the empty
            // continuation absorbs.
            Task.Run(async () =>
            {
                while (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(50), ct);

                    if (_messageReceptionStopwatch.IsRunning &&
                        _messageReceptionStopwatch.Elapsed > MessageFinishTimeout)
                    {
                        Log.Information(
                            "Messages transport {Transport} message reception timeout, received string {Message} without newline, disposing",
                            ToString(),
                            _receiveMessageBuffer);

                        Dispose();
                        return;
                    }
                }
            }, _cancellationTokenSource.Token).ContinueWith(_ => { });
        }

        public override void SendCommand(string command)
        {
            ThrowIfDisposed();
            // Sends one write with the command framed by the base class's CommandBegin and
            // CommandEnd; a 640-step rotation puts "p640" between them.
            SerialPort.Write($"{CommandBegin}{command}{CommandEnd}");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancellation comes first so the reader stops processing once its blocked read
                // returns or fails. Disposing the port then raises Disposed, which reaches
                // OnSerialPortDisposed.
                _cancellationTokenSource.Cancel();
                SerialPort.Dispose();
            }
        }

        private void OnSerialPortDisposed(object sender, EventArgs args)
        {
            // Unsubscribing first means only the first Disposed event is handled here.
            SerialPort.Disposed -= OnSerialPortDisposed;
            Log.Information("Disposed serial port {Port}", sender);
            Dispose();
        }
    }
}
