// Stand-in for a legacy Lantelin turntable (the device behind TurntableControl.Legacy.Lantelin's serial protocol). It sits on
// one end of a pseudo-terminal pair made by socat; the program opens the other end (PortName) as
// a serial port. It keeps real state (position, speed, acceleration, engine) and computes every
// answer from the commands it gets: "#<cmd>." in, "\r\n"-ended lines out.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Stubs.LegacyLantelinTurntable
{
    public sealed class LegacyLantelinTurntable : IDisposable
    {
        readonly Process _socat;
        readonly SerialPort _port;
        readonly object _sync = new object();
        readonly List<string> _received = new List<string>();
        string _moveCommand;
        int _moveSteps, _moveDirection;
        bool _stopRequested;

        public LegacyLantelinTurntable()
        {
            var directory = Directory.CreateTempSubdirectory("legacy-lantelin-").FullName;
            PortName = Path.Combine(directory, "app");
            var deviceEnd = Path.Combine(directory, "device");
            _socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={deviceEnd}") { UseShellExecute = false });
            var waited = Stopwatch.StartNew();
            while (!(File.Exists(PortName) && File.Exists(deviceEnd)) && waited.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }

            _port = new SerialPort(deviceEnd);
            _port.Open();
            new Thread(ReadCommands) { IsBackground = true }.Start();
        }

        /// <summary>The program's end of the line, opened as a serial port.</summary>
        public string PortName { get; }

        // Firmware: what this unit answers.
        public int VersionNumber { get; set; } = 3;
        public int StepsPerRound { get; set; } = 5120;
        public bool AnswersStepsPerRound { get; set; } = true;
        public bool ReportsPosition { get; set; } = true;
        /// <summary>Arduino boards answer with the short statuses #S# and #F#.</summary>
        public bool Arduino { get; set; }
        /// <summary>Steps per second for one unit of firmware speed.</summary>
        public double StepsPerSecondPerSpeedUnit { get; set; } = 10;

        // State.
        public int Position { get; private set; }
        public int Speed { get; private set; } = 500;
        public int Acceleration { get; private set; } = 100;
        public bool EngineEnabled { get; private set; }
        public int StepsPerNotify { get; private set; }
        public bool IsRotating { get; private set; }

        public IReadOnlyList<string> ReceivedCommands
        {
            get { lock (_sync) return _received.ToArray(); }
        }

        void ReadCommands()
        {
            var command = new StringBuilder();
            try
            {
                while (true)
                {
                    var c = (char)_port.ReadByte();
                    if (c == '#')
                    {
                        command.Clear();
                    }
                    else if (c == '.')
                    {
                        Execute(command.ToString());
                    }
                    else
                    {
                        command.Append(c);
                    }
                }
            }
            catch (Exception)
            {
                // The line was closed.
            }
        }

        void Execute(string command)
        {
            lock (_sync)
            {
                _received.Add(command);
                var letter = command.Length > 0 ? command[0] : ' ';
                int.TryParse(command.Substring(Math.Min(1, command.Length)), out var value);
                switch (letter)
                {
                    case 'e':
                        EngineEnabled = value != 0;
                        Reply(command, true);
                        break;
                    case 's':
                        Speed = value;
                        Reply(command, true);
                        break;
                    case 'a':
                        Acceleration = value;
                        Reply(command, true);
                        break;
                    case 'v':
                        StepsPerNotify = ReportsPosition ? value : StepsPerNotify;
                        Reply(command, ReportsPosition);
                        break;
                    case 'i':
                        Send($"Version:{VersionNumber}");
                        Reply(command, true);
                        break;
                    case 'n':
                        if (AnswersStepsPerRound)
                        {
                            Send($"StepsPerRound:{StepsPerRound}");
                        }

                        Reply(command, AnswersStepsPerRound);
                        break;
                    case 'm':
                        if (ReportsPosition)
                        {
                            Send($"Current steps:{Position}");
                        }

                        Reply(command, ReportsPosition);
                        break;
                    case 'p':
                    case 'r':
                        if (IsRotating)
                        {
                            Reply(command, false);
                            break;
                        }

                        _moveCommand = command;
                        _moveSteps = letter == 'p' ? Math.Abs(value) : int.MaxValue;
                        _moveDirection = letter == 'p' ? Math.Sign(value) : (value == 1 ? 1 : -1);
                        _stopRequested = false;
                        IsRotating = true;
                        // The motor is powered for a move.
                        EngineEnabled = true;
                        if (letter == 'p')
                        {
                            Send($"Move :{value}");
                        }
                        else
                        {
                            Reply(command, true);
                        }

                        new Thread(Move) { IsBackground = true }.Start();
                        break;
                    case 'c':
                        _stopRequested = true;
                        Reply(command, true);
                        break;
                    default:
                        Reply(command, false);
                        break;
                }
            }
        }

        void Move()
        {
            var moved = 0;
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Thread.Sleep(10);
                lock (_sync)
                {
                    var due = (int)Math.Min(_moveSteps, clock.Elapsed.TotalSeconds * Speed * StepsPerSecondPerSpeedUnit);
                    for (; moved < due && !_stopRequested; moved++)
                    {
                        Position = ((Position + _moveDirection) % StepsPerRound + StepsPerRound) % StepsPerRound;
                        // A notification counts the steps of this move, up whichever way it turns.
                        if (StepsPerNotify > 0 && (moved + 1) % StepsPerNotify == 0)
                        {
                            Send($"Current steps:{moved + 1}");
                        }
                    }

                    if (moved >= _moveSteps || _stopRequested)
                    {
                        IsRotating = false;
                        Reply(_moveCommand, true);
                        return;
                    }
                }
            }
        }

        void Reply(string command, bool success)
        {
            Send($"#{command}.#{(Arduino ? (success ? "S" : "F") : (success ? "Success" : "Fail"))}#");
        }

        void Send(string line)
        {
            try
            {
                _port.Write(line + "\r\n");
            }
            catch (Exception)
            {
                // The line was closed.
            }
        }

        public void Dispose()
        {
            _port.Dispose();
            if (!_socat.HasExited)
            {
                _socat.Kill();
            }

            _socat.Dispose();
            Directory.Delete(Path.GetDirectoryName(PortName)!, true);
        }
    }
}
