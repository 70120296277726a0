// Stand-in for the RD300 turntable (a device that can't be had here): a Modbus TCP server on
// 127.0.0.1 holding the device's 15 holding registers and acting on them as the device does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RD300Device
{
    /// <summary>
    /// Registers: 0 version, 1 steps per round, 2 max allowed speed, 3 initial speed, 4/5 current
    /// steps (low/high word), 6 target speed, 7 acceleration, 8/9 steps to rotate (low/high word),
    /// 10 direction (1 = steps up), 11 start, 12 is rotating, 13 cancellation requested, 14 lasers.
    /// A start moves the current steps toward the target at target speed / 24 steps per second and
    /// clears is-rotating when done; a cancel stops the rotation and then clears itself. Function
    /// codes 03, 06 and 16; an unknown function, an address outside 0-14 or a speed above the max
    /// allowed speed gets an exception reply (01, 02, 03).
    /// </summary>
    public sealed class RD300ModbusDevice : IDisposable
    {
        public const int RegisterCount = 15;

        private readonly ushort[] _registers = new ushort[RegisterCount];
        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private long _stepsLeft;
        private double _stepsDue;

        /// <param name="port">The port to listen on; 0 for a free one.</param>
        public RD300ModbusDevice(ushort version = 3, ushort stepsPerRound = 400, ushort maxAllowedSpeed = 9600, ushort targetSpeed = 4800, int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _registers[0] = version;
            _registers[1] = stepsPerRound;
            _registers[2] = maxAllowedSpeed;
            _registers[3] = (ushort)(targetSpeed / 4);
            _registers[6] = targetSpeed;
            _registers[7] = 100;
            _listener.Start();
            Task.Run(AcceptLoop);
            Task.Run(MotionLoop);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Register value, as the device's own firmware sees it.</summary>
        public ushort this[int address]
        {
            get { lock (_registers) return _registers[address]; }
            set { lock (_registers) _registers[address] = value; }
        }

        public uint CurrentSteps
        {
            get { lock (_registers) return (uint)(_registers[4] | _registers[5] << 16); }
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
            lock (_clients)
                _clients.ForEach(c => c.Dispose());
        }

        private async Task MotionLoop()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!_cts.IsCancellationRequested)
            {
                await Task.Delay(10).ConfigureAwait(false);
                double seconds = clock.Elapsed.TotalSeconds;
                clock.Restart();
                lock (_registers)
                    Tick(seconds);
            }
        }

        private void Tick(double seconds)
        {
            if (_registers[11] != 0)
            {
                _registers[11] = 0;
                _registers[12] = 1;
                _stepsLeft = (uint)(_registers[8] | _registers[9] << 16);
                _stepsDue = 0;
            }

            if (_registers[13] != 0)
            {
                // Stop first; the request clears itself on the next tick, after the stop is visible.
                if (_registers[12] == 0)
                    _registers[13] = 0;
                _registers[12] = 0;
                _stepsLeft = 0;
                return;
            }

            if (_registers[12] == 0)
                return;

            _stepsDue += _registers[6] / 24d * seconds;
            long steps = Math.Min(_stepsLeft, (long)_stepsDue);
            _stepsDue -= steps;
            _stepsLeft -= steps;
            uint current = (uint)(_registers[4] | _registers[5] << 16);
            current = _registers[10] != 0 ? current + (uint)steps : current - (uint)steps;
            _registers[4] = (ushort)current;
            _registers[5] = (ushort)(current >> 16);
            if (_stepsLeft == 0)
                _registers[12] = 0;
        }

        private async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_cts.Token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                lock (_clients)
                    _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var header = new byte[7];
                    while (true)
                    {
                        await stream.ReadExactlyAsync(header, _cts.Token).ConfigureAwait(false);
                        var pdu = new byte[(header[4] << 8 | header[5]) - 1];
                        await stream.ReadExactlyAsync(pdu, _cts.Token).ConfigureAwait(false);
                        byte[] reply = Handle(pdu);
                        var frame = new byte[7 + reply.Length];
                        Array.Copy(header, frame, 4);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        frame[6] = header[6];
                        reply.CopyTo(frame, 7);
                        await stream.WriteAsync(frame, _cts.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception e) when (e is IOException or OperationCanceledException or EndOfStreamException or ObjectDisposedException)
                {
                }
            }
        }

        private byte[] Handle(byte[] pdu)
        {
            byte function = pdu[0];
            int Word(int at) => pdu[at] << 8 | pdu[at + 1];
            byte[] Fail(byte code) => new[] { (byte)(function | 0x80), code };

            lock (_registers)
            {
                switch (function)
                {
                    case 3:
                    {
                        int start = Word(1), count = Word(3);
                        if (count < 1 || start + count > RegisterCount)
                            return Fail(2);
                        var reply = new byte[2 + count * 2];
                        reply[0] = function;
                        reply[1] = (byte)(count * 2);
                        for (int i = 0; i < count; i++)
                        {
                            reply[2 + 2 * i] = (byte)(_registers[start + i] >> 8);
                            reply[3 + 2 * i] = (byte)_registers[start + i];
                        }
                        return reply;
                    }
                    case 6:
                        return Write(Word(1), new[] { (ushort)Word(3) }) ?? pdu;
                    case 16:
                    {
                        var values = new ushort[Word(3)];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = (ushort)Word(6 + 2 * i);
                        return Write(Word(1), values) ?? pdu[..5];
                    }
                    default:
                        return Fail(1);
                }

                // Returns an exception reply, or null once the values are stored.
                byte[] Write(int start, ushort[] values)
                {
                    if (values.Length < 1 || start + values.Length > RegisterCount)
                        return Fail(2);
                    for (int i = 0; i < values.Length; i++)
                        if ((start + i == 3 || start + i == 6) && values[i] > _registers[2])
                            return Fail(3);
                    values.CopyTo(_registers, start);
                    return null;
                }
            }
        }
    }
}
