// Stand-in for the crane device: the vertical drive that CraneControl.StandardCrane talks to over a serial line at 9600 baud.
// It runs on one end of a pseudo-terminal pair made by socat; the program opens the other end (PortName).
// Commands come as "#<cmd>." (leading extra '#' ignored): i = info, q = position, p<N> = move to N
// (answered when the move ends), c = stop. Positions are in 1/100 degree and change over time.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Stubs.Crane
{
    public sealed class StandInCrane : IDisposable
    {
        private readonly object _lock = new object();
        private readonly string _directory;
        private readonly Process _socat;
        private readonly SerialPort _port;
        private readonly Timer _timer;
        private int _from;
        private int _target;
        private DateTime _moveStart;
        private string? _moveCommand;

        public StandInCrane(int minPosition = 0, int maxPosition = 9000, int unitsPerSecond = 9000)
        {
            MinPosition = minPosition;
            MaxPosition = maxPosition;
            UnitsPerSecond = unitsPerSecond;
            _from = _target = maxPosition;
            _moveStart = DateTime.UtcNow;

            _directory = Directory.CreateTempSubdirectory("crane").FullName;
            var devicePath = Path.Combine(_directory, "crane");
            PortName = Path.Combine(_directory, "port");
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={devicePath} pty,raw,echo=0,link={PortName}");
            var stopwatch = Stopwatch.StartNew();
            while (!(File.Exists(devicePath) && File.Exists(PortName)))
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(5))
                    throw new TimeoutException("socat made no pseudo-terminal pair");
                Thread.Sleep(20);
            }

            _port = new SerialPort(devicePath, 9600);
            _port.Open();
            new Thread(ReadLoop) { IsBackground = true }.Start();
            _timer = new Timer(_ => FinishMoveIfArrived(), null, 10, 10);
        }

        /// <summary>The end the program opens.</summary>
        public string PortName { get; }

        public int MinPosition { get; }

        public int MaxPosition { get; }

        public int UnitsPerSecond { get; }

        public int Position
        {
            get
            {
                lock (_lock)
                {
                    var travelled = (DateTime.UtcNow - _moveStart).TotalSeconds * UnitsPerSecond;
                    return travelled >= Math.Abs(_target - _from) ? _target : _from + Math.Sign(_target - _from) * (int)travelled;
                }
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            _port.Dispose();
            if (!_socat.HasExited)
                _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_directory, true);
        }

        private void ReadLoop()
        {
            var command = new StringBuilder();
            try
            {
                while (true)
                {
                    var c = (char)_port.ReadByte();
                    if (c == '.')
                    {
                        Execute(command.ToString().TrimStart('#'));
                        command.Clear();
                    }
                    else
                    {
                        command.Append(c);
                    }
                }
            }
            catch (Exception)
            {
                // The port was closed.
            }
        }

        private void Execute(string command)
        {
            lock (_lock)
            {
                if (command == "i")
                {
                    Send("Version:1.2", "SerialNumber:SC-0001", $"MIN = {MinPosition}", $"MAX = {MaxPosition}", "#i. #SUCCESS");
                }
                else if (command == "q")
                {
                    Send($"Position:{Position}#q.#SUCCESS");
                }
                else if (command == "c")
                {
                    StopMove();
                    Send("#c. #SUCCESS");
                }
                else if (command.StartsWith("p"))
                {
                    StopMove();
                    if (!int.TryParse(command.Substring(1), out var target) || target < MinPosition || target > MaxPosition)
                    {
                        Send($"#{command}. #FAIL");
                        return;
                    }

                    _from = Position;
                    _target = target;
                    _moveStart = DateTime.UtcNow;
                    _moveCommand = command;
                }
            }
        }

        /// <summary>Stops the arm where it is; a move under way ends with FAIL.</summary>
        private void StopMove()
        {
            if (_moveCommand == null)
                return;

            _from = _target = Position;
            Send($"#{_moveCommand}. #FAIL");
            _moveCommand = null;
        }

        private void FinishMoveIfArrived()
        {
            lock (_lock)
            {
                if (_moveCommand != null && Position == _target)
                {
                    Send($"#{_moveCommand}. #SUCCESS");
                    _moveCommand = null;
                }
            }
        }

        private void Send(params string[] lines)
        {
            foreach (var line in lines)
                _port.Write(line + "\r\n");
        }
    }
}
