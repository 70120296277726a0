/*
 * Sends crane commands over a legacy line-based transport and routes each reply line to the
 * pending command it belongs to. RunCommand adds a command to the pending list and then sends its
 * string. OnMessageReceived drops known noise lines and then tests patterns in a fixed priority:
 * version, serial, minimum, maximum, completion line, position reply. Info lines go to the pending
 * GetCraneInfoCommand. A completion line finds its command by exact command string, removes it and
 * sets its status. A position reply goes to the first pending GetCurrentPositionCommand. Dispose
 * aborts all pending commands and disposes the transport, and the transport's own disposal also
 * triggers Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;
using Serilog;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane
{
    public sealed class StandardCraneCommandRunner : IDisposableExtended
    {
        /// <summary>
        /// Captures everything after "Version:" to the end of the line, leading spaces included.
        /// </summary>
        private static readonly Regex VersionRegex =
            new Regex("Version:(?<version>.*)", RegexOptions.Compiled);

        private static readonly Regex SerialNumberRegex =
            new Regex("SerialNumber:(?<serialNumber>.*)", RegexOptions.Compiled);

        /// <summary>
        /// Needs exactly one whitespace character on each side of "=", whereas the MAX pattern
        /// below needs literal single spaces.
        /// </summary>
        private static readonly Regex MinPositionRegex =
            new Regex(@"MIN\s=\s(?<minPosition>.*)", RegexOptions.Compiled);

        private static readonly Regex MaxPositionRegex =
            new Regex("MAX = (?<maxPosition>.*)", RegexOptions.Compiled);

        /// <summary>
        /// The line must begin with "#". For example, "#p250.#SUCCESS" gives body "p250" and status
        /// "SUCCESS". The lazy body stops at the first "." that is followed by optional whitespace
        /// and "#".
        /// </summary>
        private static readonly Regex CommandExtractionRegex =
            new Regex(@"\A#(?<commandBody>.*?)\.\s*#(?<commandStatus>(SUCCESS|FAIL))",
                RegexOptions.Compiled);

        /// <summary>
        /// Not anchored and accepts only SUCCESS. For example, "Position:1500#q.#SUCCESS" gives
        /// position "1500"; no whitespace is allowed between "." and "#".
        /// </summary>
        private static readonly Regex CurrentPositionRegex =
            new Regex("Position:(?<position>.*?)#(?<commandBody>.*?)\\.#(?<commandStatus>(SUCCESS))",
                RegexOptions.Compiled);

        /// <summary>
        /// A command stays here from RunCommand until a matching reply removes it or Dispose aborts
        /// it.
        /// </summary>
        private readonly List<StandardCraneCommandBase> _processingCommands;

        public StandardCraneCommandRunner(LegacyLantelinMessagesTransport transport)
        {
            Transport = transport;

            _processingCommands = new List<StandardCraneCommandBase>();

            transport.Disposed += OnTransportDisposed;
            transport.MessageReceived += OnMessageReceived;
        }

        public LegacyLantelinMessagesTransport Transport { get; set; }

        public override string ToString()
        {
            return $"{nameof(StandardCraneCommandRunner)} on transport \"{Transport}\"";
        }

        /// <summary>
        /// Throws if the runner is disposed or the command has already run. It returns the same
        /// instance, so callers can chain WaitFinishAsync. The status is left unchanged.
        /// </summary>
        public StandardCraneCommandBase RunCommand(StandardCraneCommandBase command)
        {
            this.ThrowIfDisposed();
            if (command.Status != TurntableCommandStatus.NotRun)
                throw new ArgumentException("Provided command not in NotRun state.");

            Log.Information("{Sender} is sending command {Command}", this, command);

            // Added before sending so that a reply arriving immediately can already find the
            // command.
            _processingCommands.Add(command);
            Transport.SendCommand(command.CommandString);

            return command;
        }

        private void OnMessageReceived(LegacyLantelinMessagesTransport sender, string message)
        {
            Log.Information("{CommandRunner} received message {Message} from {Sender}", this, message, sender);

            // Blank lines, speed and position telemetry, and the device's fixed banner and help
            // lines are ignored. Any other line that matches no pattern below throws.
            if (string.IsNullOrWhiteSpace(message)
                || message.StartsWith("SPD = ")
                || message.StartsWith("CURR POS = ")
                || message.StartsWith("Loop")
                || message == "Valmetra vertical drive"
                || message == "<<ACTUATOR CONTROL>>"
                || message == "Available commands:"
                || message == "q - check current position;"
                || message == "p<X> - pull-out/pull-in to <X> position;"
                || message == "c - automatic calibration 'minimum', 'maximum';"
                || message == "MIN<X> - manually calibration 'minimum';"
                || message == "MAX<X> - manually calibration 'maximum';"
                || message == "SPD<X> - manually calibration 'speed';"
                || message == "i - information."
                || message == "Current config:")
            {
                return;
            }

            // All six patterns are evaluated up front, but only the first success in the if-chain
            // order is used.
            var versionMatch = VersionRegex.Match(message);
            var serialNumberMatch = SerialNumberRegex.Match(message);
            var minPositionMatch = MinPositionRegex.Match(message);
            var maxPositionMatch = MaxPositionRegex.Match(message);
            var commandExtractionMatch = CommandExtractionRegex.Match(message);
            var currentPositionMatch = CurrentPositionRegex.Match(message);

            // Single throws when zero or several info commands are pending, so a version or serial
            // line arriving with none pending raises an exception.
            if (versionMatch.Success)
            {
                _processingCommands.OfType<GetCraneInfoCommand>()
                    .Single()
                    .HandleVersion(versionMatch.Groups["version"].Value);
            }
            else if (serialNumberMatch.Success)
            {
                _processingCommands.OfType<GetCraneInfoCommand>()
                    .Single()
                    .HandleCustomMessage(serialNumberMatch.Groups["serialNumber"].Value);
            }
            else if (minPositionMatch.Success)
            {
                // SingleOrDefault with ?. silently drops limit lines when no info command is
                // pending; it still throws if more than one is pending.
                _processingCommands.OfType<GetCraneInfoCommand>()
                    .SingleOrDefault()
                    ?.HandleCustomMessage(minPositionMatch.Groups["minPosition"].Value);
            }
            else if (maxPositionMatch.Success)
            {
                _processingCommands.OfType<GetCraneInfoCommand>()
                    .SingleOrDefault()
                    ?.HandleCustomMessage(maxPositionMatch.Groups["maxPosition"].Value);
            }
            else if (commandExtractionMatch.Success)
            {
                var commandBody = commandExtractionMatch.Groups["commandBody"].Value;
                var commandStatus = commandExtractionMatch.Groups["commandStatus"].Value;

                // Exact string match that takes the earliest pending command. With two pending "q"
                // commands, the first one sent is completed. When nothing matches, Remove(null)
                // does nothing and the line is dropped.
                var command = _processingCommands.Find(cmd => cmd.CommandString.Equals(commandBody));

                _processingCommands.Remove(command);
                // Any status text other than "SUCCESS", which means "FAIL", marks the command
                // Failed.
                command?.SetStatus(commandStatus.Equals("SUCCESS")
                    ? TurntableCommandStatus.Success
                    : TurntableCommandStatus.Failed);
            }
            else if (currentPositionMatch.Success)
            {
                var position = currentPositionMatch.Groups["position"].Value;
                var commandStatus = currentPositionMatch.Groups["commandStatus"].Value;

                // Picks the first pending position command regardless of its command string. If
                // parsing throws, the command stays pending and the exception leaves this handler.
                var command = _processingCommands.OfType<GetCurrentPositionCommand>().FirstOrDefault();
                command?.HandleCustomMessage(position);
                _processingCommands.Remove(command);
                command?.SetStatus(commandStatus.Equals("SUCCESS")
                    ? TurntableCommandStatus.Success
                    : TurntableCommandStatus.Failed);
            }
            else
            {
                // Thrown from inside the MessageReceived handler, so it reaches whatever raised
                // that event.
                throw new InvalidDataReceivedException($"Unexpected message received from crane: {message}");
            }
        }

        public event TypedEventHandler<IDisposableExtended>? Disposed;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Idempotent: IsDisposed is set before any cleanup, so re-entry through the transport's
        /// Disposed event returns at once. The order is abort pending commands, clear the list,
        /// dispose the transport, log, then raise Disposed.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            _processingCommands.ForEach(command => command.Abort());
            _processingCommands.Clear();

            Transport?.Dispose();

            Log.Information("Disposed commands runner {CommandRunner}", this);
            Disposed?.Invoke(this);
        }

        /// <summary>
        /// Unsubscribes first so that the transport disposal triggered inside Dispose cannot call
        /// back into this handler.
        /// </summary>
        private void OnTransportDisposed(IDisposableExtended sender)
        {
            if (Transport != null)
            {
                Transport.Disposed -= OnTransportDisposed;
            }

            Dispose();
        }
    }
}
