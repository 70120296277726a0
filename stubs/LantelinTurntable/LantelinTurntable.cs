// Stand-in for the Lantelin turntable, a device that cannot be had here. It speaks the device's text
// protocol as TurntableControl.Lantelin uses it ("#Command:arg." in; "[#Command.reply]" out, a status word or a value;
// "[#.CurrentSteps:n]" pushed while turning, n the steps of the current rotation counted up whichever way
// it turns; the "#l." handshake), keeps the device's state, turns the table in time, and serves it over
// TCP on 127.0.0.1 (the Wi-Fi table) or a pseudo-terminal (the serial one).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public sealed class LantelinTurntable : IDisposable
    {
        private readonly object _sync = new object();
        private readonly Timer _motor;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly List<int> _segments = new List<int>(); // steps left in each move, the first one running
        private Action<string> _send = _ => { };
        private TcpListener? _listener;
        private int _ptyKeeper = -1;
        private string? _moveCommand, _cancelCommand;
        private bool _infinite;
        private int _direction, _sinceNotify, _rotated;
        private double _speed, _fraction, _lastTick;

        public LantelinTurntable(string versionInfo = "MFTv5 STEP_MOTOR_DRIVER_TYPE=SX60 SUPPORT_PHOTO_SHOOTING SUPPORT_WIFI",
            int stepsPerRound = 3600, int lampsCount = 4)
        {
            VersionInfo = versionInfo;
            StepsPerRound = stepsPerRound;
            MaxAllowedSpeed = 4 * stepsPerRound;
            InitialSpeed = TargetSpeed = Acceleration = stepsPerRound;
            Lamps = new byte[lampsCount];
            _motor = new Timer(_ => Tick(), null, 10, 10);
        }

        public string VersionInfo { get; }
        public int StepsPerRound { get; }
        public int MaxAllowedSpeed { get; }
        public int InitialSpeed { get; private set; }
        public int TargetSpeed { get; private set; }
        public int Acceleration { get; private set; }
        public bool EngineEnabled { get; private set; }
        public bool ManualRotationMode { get; private set; }
        public int ManualSpeed { get; private set; }
        public int StepsPerNotify { get; private set; }
        public int CurrentSteps { get; private set; }
        public ulong AccumulatedSteps { get; private set; }
        public byte[] Lamps { get; }
        public int PhotoShootingStartStep { get; private set; }
        public int StepsPerPhoto { get; private set; }
        public int PhotosShot { get; private set; }
        public bool IsShootingPhotos { get; private set; }
        public int Esp8266CommandsDelay { get; private set; }
        /// <summary>What the Wi-Fi module was given, in order.</summary>
        public List<string> Esp8266Received { get; } = new List<string>();

        private bool IsMoving => _infinite || _segments.Count > 0;
        private bool IsRotating => IsMoving || (ManualRotationMode && ManualSpeed != 0);

        /// <summary>Listens on 127.0.0.1 at the given port (0: a free one), serving one connection at a time; returns the port.</summary>
        public int ListenTcp(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Run(() =>
            {
                while (true)
                {
                    using var client = _listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    Serve(stream.Read, text => stream.Write(Encoding.ASCII.GetBytes(text)));
                }
            });
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        /// <summary>Opens a pseudo-terminal pair and serves its master side; returns the path to open as a serial port.</summary>
        public string OpenPty()
        {
            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            var path = Marshal.PtrToStringAnsi(ptsname(master))!;
            // Holding the slave open keeps the master readable before and between the program's openings.
            _ptyKeeper = open(path, O_RDWR | O_NOCTTY);
            Run(() =>
            {
                Serve((buffer, offset, count) => Math.Max(0, (int)read(master, buffer, count)),
                    text => { var bytes = Encoding.ASCII.GetBytes(text); write(master, bytes, bytes.Length); });
                close(master);
            });
            return path;
        }

        public void Dispose()
        {
            _motor.Dispose();
            _listener?.Stop();
            if (_ptyKeeper >= 0) close(_ptyKeeper); // the master's reader then sees the line drop and closes it
        }

        private static void Run(Action loop) =>
            new Thread(() => { try { loop(); } catch (Exception) { } }) { IsBackground = true }.Start();

        private void Serve(Func<byte[], int, int, int> read, Action<string> send)
        {
            lock (_sync) _send = send;
            var buffer = new byte[256];
            StringBuilder? frame = null;
            int count;
            while ((count = read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    char ch = (char)buffer[i];
                    if (ch == '#' && frame == null) frame = new StringBuilder();
                    else if (ch == '.' && frame != null) { Handle(frame.ToString()); frame = null; }
                    else frame?.Append(ch);
                }
            }
        }

        private void Handle(string frame)
        {
            lock (_sync)
            {
                if (frame == "l")
                {
                    _send("#l.#Success#\r\n");
                    return;
                }

                Reply(frame, "Processing");
                string? status;
                try
                {
                    status = Execute(frame);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    status = "Failed";
                }
                if (status != null) Reply(frame, status);
            }
        }

        /// <summary>Carries out one command; returns its final status, or null when the status comes later.</summary>
        private string? Execute(string frame)
        {
            int colon = frame.IndexOf(':');
            string name = colon < 0 ? frame : frame.Substring(0, colon), arg = colon < 0 ? "" : frame.Substring(colon + 1);
            int Arg() => int.Parse(arg, CultureInfo.InvariantCulture);
            string Value(object value)
            {
                Reply(frame, Convert.ToString(value, CultureInfo.InvariantCulture)!);
                return "Success";
            }

            switch (name)
            {
                case "GetStepsPerRound": return Value(StepsPerRound);
                case "GetMaxAllowedSpeed": return Value(MaxAllowedSpeed);
                case "GetInitialSpeed": return Value(InitialSpeed);
                case "GetIsRotating": return Value(IsRotating ? 1 : 0);
                case "GetIsCancellationRequested": return Value(_cancelCommand != null ? 1 : 0);
                case "GetCurrentSteps": return Value(CurrentSteps);
                case "GetManualRotationModeEnabled": return Value(ManualRotationMode ? 1 : 0);
                case "GetVersionInfo": return Value(VersionInfo);
                case "GetAccumulatedStepsCount": return Value(AccumulatedSteps);
                case "GetIsShootingPhotos": return Value(IsShootingPhotos ? 1 : 0);
                case "GetLampsCount": return Value(Lamps.Length);
                case "GetLampBrightness": return Arg() >= 0 && Arg() < Lamps.Length ? Value(Lamps[Arg()]) : "Failed";
                case "SetTargetSpeed": TargetSpeed = Speed(Arg()); break;
                case "SetInitialSpeed": InitialSpeed = Speed(Arg()); break;
                case "SetAcceleration": Acceleration = Arg(); break;
                case "SetStepsPerNotify": StepsPerNotify = Arg(); _sinceNotify = 0; break;
                case "SetEngineEnabled": EngineEnabled = Arg() != 0; break;
                case "SetManualRotationModeEnabled": ManualRotationMode = Arg() != 0; _rotated = _sinceNotify = 0; break;
                case "SetSpeedManually": ManualSpeed = Arg(); break;
                case "SetPhotoShootingStartStep": PhotoShootingStartStep = Arg(); break;
                case "SetPhotoShootingStepsPerPhoto": StepsPerPhoto = Arg(); break;
                case "SetCustomEsp8266CommandsDelay": Esp8266CommandsDelay = Arg(); break;
                case "SetCommonBrightness": Array.Fill(Lamps, checked((byte)Arg())); break;
                case "SetLampBrightness":
                    int lamp = Arg() & 0xFF;
                    if (lamp >= Lamps.Length) return "Failed";
                    Lamps[lamp] = (byte)(Arg() >> 8);
                    break;
                case "ResetAccumulatedStepsCount": AccumulatedSteps = 0; break;
                case "RotateSteps":
                    if (IsRotating || ManualRotationMode) return "Failed";
                    _segments.Add(Arg());
                    _moveCommand = frame;
                    return null;
                case "RotateInfinite":
                    if (IsRotating || ManualRotationMode) return "Failed";
                    _infinite = true;
                    _direction = Arg() != 0 ? 1 : -1;
                    _moveCommand = frame;
                    return null;
                case "CancelRotation":
                    if (!IsMoving) break;
                    _cancelCommand = frame;
                    return null;
                case "ShootPhotos":
                    int photos = Arg();
                    if (IsRotating || ManualRotationMode || photos <= 0 || StepsPerPhoto <= 0) return "Failed";
                    // The first photo at the start step, each next one a photo's steps further on.
                    int toStart = ((PhotoShootingStartStep - CurrentSteps) % StepsPerRound + StepsPerRound) % StepsPerRound;
                    _segments.Add(toStart);
                    for (int i = 1; i < photos; i++) _segments.Add(StepsPerPhoto);
                    IsShootingPhotos = true;
                    PhotosShot = 0;
                    return Value(toStart + (photos - 1) * StepsPerPhoto);
                case "ExecuteCustomEsp8266Command":
                case "ExecuteCustomEsp8266CommandAppendNewline":
                    Esp8266Received.Add(name.EndsWith("Newline") ? arg + "\r\n" : arg);
                    // The firmware waits the set delay for the module before it answers.
                    Task.Delay(Esp8266CommandsDelay).ContinueWith(_ => { lock (_sync) Reply(frame, "Success"); });
                    return null;
                default: return "Failed";
            }
            return "Success";
        }

        private int Speed(int stepsPerSecond) =>
            stepsPerSecond > 0 && stepsPerSecond <= MaxAllowedSpeed ? stepsPerSecond : throw new OverflowException();

        private void Reply(string command, string reply) => _send($"[#{command}.{reply}]");

        private void Tick()
        {
            lock (_sync)
            {
                double now = _clock.Elapsed.TotalSeconds, dt = now - _lastTick;
                _lastTick = now;
                if (ManualRotationMode)
                {
                    _fraction += ManualSpeed * dt;
                    Move((int)Math.Truncate(_fraction));
                    return;
                }
                if (!IsMoving) return;
                if (_cancelCommand != null)
                {
                    Stop("Canceled");
                    Reply(_cancelCommand, "Success");
                    _cancelCommand = null;
                    return;
                }

                _speed = Math.Min(TargetSpeed, Math.Max(_speed, InitialSpeed) + Acceleration * dt);
                _fraction += _speed * dt;
                int steps = (int)_fraction;
                if (_infinite)
                {
                    Move(steps * _direction);
                    return;
                }

                steps = Math.Min(steps, Math.Abs(_segments[0]));
                Move(steps * Math.Sign(_segments[0]));
                _segments[0] -= steps * Math.Sign(_segments[0]);
                if (_segments[0] != 0) return;
                _segments.RemoveAt(0);
                if (IsShootingPhotos) PhotosShot++;
                if (_segments.Count == 0) Stop("Success");
            }
        }

        private void Move(int steps)
        {
            _fraction -= steps;
            for (int i = 0; i < Math.Abs(steps); i++) // one motor step at a time
            {
                CurrentSteps += Math.Sign(steps);
                AccumulatedSteps++;
                _rotated++;
                if (++_sinceNotify >= StepsPerNotify && StepsPerNotify > 0) Notify();
            }
        }

        private void Notify()
        {
            _sinceNotify = 0;
            _send($"[#.CurrentSteps:{_rotated}]");
        }

        private void Stop(string status)
        {
            _segments.Clear();
            _infinite = IsShootingPhotos = false;
            _speed = _fraction = 0;
            if (StepsPerNotify > 0 && _sinceNotify > 0) Notify();
            _rotated = 0;
            if (_moveCommand != null) Reply(_moveCommand, status);
            _moveCommand = null;
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc")] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] private static extern int close(int fd);
    }
}
