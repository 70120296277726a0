/*
 * Carries Lantelin commands and messages over a serial port that must already be open.
 * StartListening runs a loop that reads one byte at a time and sorts the characters into framed
 * messages or single outside characters. Cancellation, a read error or a handler exception ends
 * the loop, and the continuation then disposes the transport. The transport also disposes itself
 * when the port is disposed elsewhere.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    public sealed class LantelinSerialMessagesTransport : LantelinMessagesTransport
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly StringBuilder _receiveMessageBuffer;

        private bool _isReadingMessage;

        public LantelinSerialMessagesTransport(SerialPort serialPort)
        {
            if (!serialPort.IsOpen)
                throw new ArgumentException("Serial port is not open.");

            SerialPort = serialPort;
            _cancellationTokenSource = new CancellationTokenSource();
            _receiveMessageBuffer = new StringBuilder();
            // Lets the transport shut down when other code disposes the port; the handler
            // unsubscribes before calling Dispose.
            SerialPort.Disposed += OnSerialPortDisposed;
        }

        public override string ConnectionInfo => SerialPort.PortName;

        public SerialPort SerialPort { get; }

        public override string ToString()
        {
            // PortName is read inside a try block, so ToString, which log messages and
            // ObjectDisposedException use, still returns text if reading the name fails.
            try
            {
                return $"Serial messages transport on port {SerialPort.PortName}";
            }
            catch (Exception)
            {
                return "Serial messages transport on undetermined port";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellationTokenSource.Cancel();
                // Disposing the port raises its Disposed event, whose handler calls Dispose again;
                // IsDisposed is already true by then, so that call returns at once.
                SerialPort.Dispose();
            }
        }

        internal override void StartListening()
        {
            ThrowIfDisposed();

            var ct = _cancellationTokenSource.Token;
            Task.Factory
                .StartNew(() =>
                {
                    while (true)
                    {
                        ct.ThrowIfCancellationRequested();
                        // ReadByte blocks until a byte arrives, so cancellation is seen only after
                        // the next byte or when the closed port makes the read throw; a -1
                        // end-of-stream result makes Convert.ToByte throw and ends the loop.
                        var ch = Convert.ToChar(Convert.ToByte(SerialPort.ReadByte()));
                        ct.ThrowIfCancellationRequested();
                        switch (ch)
                        {
                            case '\0':
                                continue; // NOTE: seems to always be leading byte, skip it.
                            case MessageBegin:
                                // NOTE: this doesn't seem to work with firmware.
                                //       However, not clearing doesn't seem to cause any problems.
                                _receiveMessageBuffer.Clear();
                                _isReadingMessage = true;
                                continue;
                            case MessageEnd:
                                if (!_isReadingMessage)
                                    continue;

                                // Handlers run on this loop's thread, so reading waits until they
                                // return, and a throwing handler ends the listener.
                                RaiseMessageReceived(_receiveMessageBuffer.ToString());
                                _isReadingMessage = false;
                                continue;
                        }

                        if (_isReadingMessage)
                        {
                            _receiveMessageBuffer.Append(ch);
                        }
                        else
                            RaiseCharacterOutsideOfMessageReceived(ch);
                    }
                }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current)
                .ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        Log.Warning(task.Exception, "Serial port listener in {SerialMessagesTransport} thrown an exception", this);
                    }

                    // Runs after every way the loop can end, including the cancellation started by
                    // Dispose itself, in which case this repeated Dispose returns immediately.
                    Dispose();
                });
        }

        internal override void SendCommand(string command)
        {
            ThrowIfDisposed();
            // For the command CancelRotation the text written is #CancelRotation., encoded with
            // the port's Encoding.
            SerialPort.Write($"{CommandBegin}{command}{CommandEnd}");
        }

        private void OnSerialPortDisposed(object? sender, EventArgs args)
        {
            SerialPort.Disposed -= OnSerialPortDisposed;
            Log.Information("Disposed serial port {Port}", sender);
            Dispose();
        }
    }
}
