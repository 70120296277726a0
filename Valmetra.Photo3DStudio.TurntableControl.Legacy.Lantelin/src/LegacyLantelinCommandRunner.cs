/*
 * Tracks the commands sent to the turntable and completes them from the text messages the
 * transport delivers. RunCommand adds a command to a pending list and sends its string. Each
 * received message is tested against several patterns: value replies go to the pending command of
 * the matching type, and a trailing status goes to a handler chosen by letters in the command
 * body. The cancel, rotate and infinite-rotate handlers also finish one another's pending
 * commands, since one reply may close more than one of them. Disposing aborts the pending commands
 * and disposes the transport, and disposing the transport disposes the runner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    /// <summary>
    /// A command runner used to interpret commands sent to turntable using Lantelin protocol.
    /// </summary>
    public sealed class LegacyLantelinCommandRunner : IDisposableExtended
    {
        #region Regular expressions

        /// <summary>
        /// With '#' as begin and '.' as end the pattern becomes #(body)\.\s*#(status)#. For
        /// example, "#p100.#S#" gives the body "p100" and the status "S". The lazy body stops at
        /// the first '.' that is followed by a status block. An empty status ("#x.##") also matches
        /// and is passed on unchanged.
        /// </summary>
        static readonly Regex CommandExtractionRegex =
            new Regex($@"{LegacyLantelinMessagesTransport.CommandBegin}(?<commandBody>.*?)\{LegacyLantelinMessagesTransport.CommandEnd}(\s*)#(?<commandStatus>Success|SUCCESS|Fail|FAIL|S|F|)#", RegexOptions.Compiled);

        /// <summary>
        /// Only one digit is captured, so "Version:12" yields "1".
        /// </summary>
        static readonly Regex VersionInfoRegex =
            new Regex("Version:(?<versionNumber>\\d)", RegexOptions.Compiled);

        static readonly Regex StepsPerRoundRegex =
            new Regex("StepsPerRound:(?<stepsPerRound>\\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Only digits are accepted, so a negative step count does not match and is not reported.
        /// </summary>
        static readonly Regex CurrentStepsRegex =
            new Regex("Current steps:(?<currentSteps>\\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Unlike the current-steps pattern, this one allows a leading minus, because a rotation
        /// can run in either direction.
        /// </summary>
        static readonly Regex RotateStepsProcessingRegex =
            new Regex($@"Move :(?<stepsCount>-?\d+)", RegexOptions.Compiled);

        #endregion

        /// <summary>
        /// Holds the commands that have been sent and are not yet finished. The handlers look up
        /// commands here by type or by exact command string, and their Single/SingleOrDefault calls
        /// throw if two pending commands of one looked-up type exist.
        /// </summary>
        readonly List<LegacyLantelinCommandBase> _processingCommands;

        /// <summary>
        /// Initiates a new instance with provided transport channel.
        /// </summary>
        /// <param name="transport">The transport channel to use.</param>
        public LegacyLantelinCommandRunner(LegacyLantelinMessagesTransport transport)
        {
            Transport = transport;
            _processingCommands = new List<LegacyLantelinCommandBase>();
            // When the transport is disposed on its own, this subscription disposes the runner
            // too, so pending commands are aborted.
            transport.Disposed += OnTransportDisposed;
            transport.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// Raised with the raw digit string when a "Current steps:" message arrives while no
        /// GetCurrentStepsCommand is pending, which is how unsolicited position notifications reach
        /// the feedback provider.
        /// </summary>
        internal event TypedEventHandler<LegacyLantelinCommandRunner, string> CurrentStepsMessageReceived;

        /// <summary>
        /// Raised on every message whose status uses the short "S" or "F" form, not only the first
        /// one.
        /// </summary>
        internal event TypedEventHandler<LegacyLantelinCommandRunner> ArduinoDetected;

        /// <summary>
        /// Gets a value indicating whether the turntable is an Arduino implementation.
        /// </summary>
        public bool IsArduino { get; private set; }

        /// <summary>
        /// Gets the transport channel used.
        /// </summary>
        public LegacyLantelinMessagesTransport Transport { get; }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(LegacyLantelinCommandRunner)} on transport \"{Transport}\"";
        }

        /// <summary>
        /// Runs the provided command on the turntable.
        /// </summary>
        /// <param name="command">A command to run.</param>
        /// <returns>The processed command.</returns>
        public LegacyLantelinCommandBase RunCommand(LegacyLantelinCommandBase command)
        {
            this.ThrowIfDisposed();
            // Only fresh commands are accepted, because a command's status is driven forward by
            // replies and a reused command would already be past NotRun.
            if (command.Status != TurntableCommandStatus.NotRun)
            {
                throw new ArgumentException("Provided command not in NotRun state.");
            }

            Log.Information("{Sender} is sending command {Command}", this, command);
            // The command is added before the string is sent, so a reply handled right after the
            // send can be matched to it.
            _processingCommands.Add(command);
            Transport.SendCommand(command.CommandString);
            return command;
        }

        void OnMessageReceived(LegacyLantelinMessagesTransport sender, string message)
        {
            Log.Information("{CommandRunner} received message {Message} from {Sender}",
                this, message, sender);

            // All patterns are tested against the same message, and every one that matches is
            // handled in turn: version, steps per round, current steps, the move notice, then the
            // status block.
            var extractionMatch = CommandExtractionRegex.Match(message);

            var versionInfoMatch = VersionInfoRegex.Match(message);
            var stepsPerRoundMatch = StepsPerRoundRegex.Match(message);
            var currentStepsMatch = CurrentStepsRegex.Match(message);
            var rotateStepsMatch = RotateStepsProcessingRegex.Match(message);

            if (versionInfoMatch.Success)
            {
                // Single requires exactly one pending GetVersionInfoCommand and throws
                // InvalidOperationException otherwise. The same applies to GetStepsPerRoundCommand
                // below.
                _processingCommands.OfType<GetVersionInfoCommand>().Single().
                    HandleCustomMessage(versionInfoMatch.Groups["versionNumber"].Value);
            }

            if (stepsPerRoundMatch.Success)
            {
                _processingCommands.OfType<GetStepsPerRoundCommand>().Single().
                    HandleCustomMessage(stepsPerRoundMatch.Groups["stepsPerRound"].Value);
            }

            if (currentStepsMatch.Success)
            {
                // Unlike version and steps-per-round replies, a current-steps value may arrive
                // with no request pending, so its absence is allowed here.
                var currentStepsCommand = _processingCommands.OfType<GetCurrentStepsCommand>().SingleOrDefault();
                var currentStepsValue = currentStepsMatch.Groups["currentSteps"].Value;
                if (currentStepsCommand != null)
                {
                    currentStepsCommand.HandleCustomMessage(currentStepsValue);
                }
                else
                {
                    CurrentStepsMessageReceived?.Invoke(this, currentStepsValue);
                }
            }

            if (rotateStepsMatch.Success)
            {
                // The "Move :" notice marks the start of a step rotation. It moves the pending
                // RotateStepsCommand from NotRun to Processing.
                var command = _processingCommands.OfType<RotateStepsCommand>().SingleOrDefault();

                // At least in one case there are no running rotate steps commands
                // on the queue, but we still get a notification from the device.
                if (command == null)
                {
                    return;
                }

                // The value can carry a sign, so "Move :-1" parses to -1. Digits beyond the int
                // range make int.Parse throw.
                var arduinoStepsCount = int.Parse(rotateStepsMatch.Groups["stepsCount"].Value);
                // A mismatch is only logged, and the command is still moved to Processing.
                if (arduinoStepsCount != command.StepsCount)
                {
                    Log.Warning("Steps count mismatch command {Command}, received string is {String}",
                        command, message);
                }

                // A second move notice for the same command finds it already in Processing and
                // throws here.
                if (command.Status != TurntableCommandStatus.NotRun)
                {
                    throw new InvalidOperationException($"Command {command.CommandString} should have been in NotRun status when received message {message}");
                }

                command.SetStatus(TurntableCommandStatus.Processing);
            }

            if (extractionMatch.Success)
            {
                var commandBody = extractionMatch.Groups["commandBody"].Value;
                var commandStatus = extractionMatch.Groups["commandStatus"].Value;
                // The short status markers identify the Arduino firmware. Once IsArduino is set it
                // stays true for the runner's lifetime.
                if (commandStatus == "S" || commandStatus == "F")
                {
                    Log.Information("Detected Arduino");
                    IsArduino = true;
                    ArduinoDetected?.Invoke(this);
                }

                // Normalises the status text. "Fail", "FAIL" and "F" become "Failed" and "S" and
                // "SUCCESS" become "Success"; an empty status passes through and later throws in
                // the handlers.
                commandStatus = commandStatus == "Fail" || commandStatus == "FAIL"
                    ? @"Failed"
                    : commandStatus == "F"
                        ? @"Failed"
                        : commandStatus == "S" || commandStatus == "SUCCESS"
                            ? @"Success"
                            : commandStatus;

                // The checks below run in order, so a body containing 'r' is treated as infinite
                // rotation even if it also contains 'c' or 'p'. For example, "c" routes to
                // cancellation, "p100" to step rotation, and "Move :100" (which has none of these
                // letters) to step rotation through the second test.
                var infiniteRotation = commandBody.Contains("r");

                var isCancellationMessage = commandBody.Contains("c");
                var isRotateMessage = commandBody.Contains("p") || commandBody.Contains("Move :");

                if (infiniteRotation)
                {
                    HandleRotateInfiniteCommandStatus(commandStatus);
                }
                else if (isCancellationMessage)
                {
                    HandleCancellationCommandStatus(commandStatus);
                }
                else if (isRotateMessage)
                {
                    HandleRotateStepsCommandStatus(commandStatus);
                }
                else
                {
                    // Any other body is matched against pending commands by its exact command
                    // string.
                    HandleOtherCommandsStatus(commandBody, commandStatus);
                }
            }
        }

        /// <summary>
        /// Handles a cancellation reply. Success moves the cancel command to Processing. On Arduino
        /// it is completed here. Otherwise it stays pending until a rotation success closes it
        /// through FinishPendingCancellationCommand.
        /// </summary>
        void HandleCancellationCommandStatus(string commandStatus)
        {
            var cancelCommand = _processingCommands.OfType<CancelRotationCommand>().SingleOrDefault();
            if (cancelCommand == null)
            {
                // There were some cases when there is no command cancel running
                Log.Information("{Handler}: no running command of corresponding type found, probably already handled along with some other command", nameof(HandleCancellationCommandStatus));
                return;
            }

            switch (commandStatus)
            {
                case @"Success":
                    cancelCommand.SetStatus(TurntableCommandStatus.Processing);
                    if (IsArduino)
                    {
                        // This blocks the thread that delivered the message for 2000 ms before the
                        // cancel is marked successful.
                        Thread.Sleep(2000);
                        cancelCommand.SetStatus(TurntableCommandStatus.Success);
                    }
                    break;
                case @"Failed":
                    cancelCommand.SetStatus(TurntableCommandStatus.Failed);
                    break;
                default:
                    // This is reached by an empty or unrecognised status, because only "Success"
                    // and "Failed" remain after normalisation.
                    throw new InvalidDataReceivedException("Received unexpected command status.");
            }

            if (cancelCommand.IsFinished())
            {
                // A successful cancel also completes any remaining rotate commands, since the device
                // may not report them separately.
                _processingCommands.Remove(cancelCommand);
                if (cancelCommand.Status == TurntableCommandStatus.Success)
                {
                    // 2 additional commands are needed due sone use cases, where others are not handled
                    HandleRotateStepsCommandStatus(@"Success");
                    // The infinite-rotation handler moves a NotRun command to Processing but
                    // finishes a Processing one, so this call ends an infinite rotation only if it
                    // had already started.
                    HandleRotateInfiniteCommandStatus(@"Success");
                }
            }
        }

        /// <summary>
        /// Handles a step-rotation status. On success, any pending cancel is closed first, then the
        /// rotation is marked successful. The command is removed once it reports finished.
        /// </summary>
        void HandleRotateStepsCommandStatus(string commandStatus)
        {
            var rotateCommand = _processingCommands.OfType<RotateStepsCommand>().SingleOrDefault();
            if (rotateCommand == null)
            {
                Log.Information("{Handler}: no running command of corresponding type found, probably already handled along with some other command", nameof(HandleRotateStepsCommandStatus));
                return;
            }
            switch (commandStatus)
            {
                case @"Success":
                    FinishPendingCancellationCommand();
                    rotateCommand.SetStatus(TurntableCommandStatus.Success);
                    break;
                case @"Failed":
                    rotateCommand.SetStatus(TurntableCommandStatus.Failed);
                    break;
                default:
                    throw new InvalidDataReceivedException("Received unexpected command status.");
            }

            if (rotateCommand.IsFinished())
            {
                _processingCommands.Remove(rotateCommand);
            }
        }

        /// <summary>
        /// An infinite rotation gets two "Success" replies: the first moves it from NotRun to
        /// Processing, and the second completes it. For example, "#r.#S#" received twice leaves it
        /// in Processing, then marks it Success and removes it.
        /// </summary>
        void HandleRotateInfiniteCommandStatus(string commandStatus)
        {
            var rotateInfiniteCommand = _processingCommands.OfType<RotateInfiniteCommand>().SingleOrDefault();
            if (rotateInfiniteCommand == null)
            {
                Log.Information("{Handler}: no running command of corresponding type found, probably already handled along with some other command", nameof(HandleRotateInfiniteCommandStatus));
                return;
            }

            switch (commandStatus)
            {
                case @"Success":
                    if (rotateInfiniteCommand.Status == TurntableCommandStatus.Processing)
                    {
                        FinishPendingCancellationCommand();
                        rotateInfiniteCommand.SetStatus(TurntableCommandStatus.Success);
                    }
                    else
                    {
                        rotateInfiniteCommand.SetStatus(TurntableCommandStatus.Processing);
                    }

                    break;
                case @"Failed":
                    rotateInfiniteCommand.SetStatus(TurntableCommandStatus.Failed);
                    break;
                default:
                    throw new InvalidDataReceivedException("Received unexpected command status.");
            }

            if (!rotateInfiniteCommand.IsFinished())
            {
                return;
            }

            _processingCommands.Remove(rotateInfiniteCommand);
        }

        void HandleOtherCommandsStatus(string commandBody, string commandStatus)
        {
            // SingleOrDefault throws if two pending commands share the same command string, so
            // identical commands must not be pending at the same time.
            var command = _processingCommands.SingleOrDefault(c => c.CommandString == commandBody);
            if (command == null)
            {
                // A status with no matching command is logged and ignored rather than treated as
                // an error.
                Log.Warning("Received command status {Body}:{Status} but there was no matching running command", commandBody, commandStatus);
                return;
            }

            switch (commandStatus)
            {
                case @"Success":
                    command.SetStatus(TurntableCommandStatus.Success);
                    break;
                case @"Failed":
                    command.SetStatus(TurntableCommandStatus.Failed);
                    break;
                default:
                    throw new InvalidDataReceivedException("Received unexpected command status.");
            }

            if (command.IsFinished())
            {
                _processingCommands.Remove(command);
            }
        }

        /// <summary>
        /// Called when a rotation ends successfully. It marks any pending cancel as successful and
        /// removes it whatever state it was in, because the end of the rotation confirms the
        /// cancel.
        /// </summary>
        void FinishPendingCancellationCommand()
        {
            var cancelCommand = _processingCommands.OfType<CancelRotationCommand>().SingleOrDefault();
            if (cancelCommand == null)
            {
                return;
            }

            cancelCommand.SetStatus(TurntableCommandStatus.Success);
            _processingCommands.Remove(cancelCommand);
        }

        #region IDisposableExtended

        /// <inheritdoc/>
        public event TypedEventHandler<IDisposableExtended> Disposed;

        /// <inheritdoc/>
        public bool IsDisposed { get; private set; }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Calling Dispose again returns here. This also stops the loop back from
            // OnTransportDisposed when the transport below is disposed.
            if (IsDisposed)
            {
                return;
            }

            // The flag is set before aborting and disposing the transport, so the re-entrant call
            // triggered by the transport's Disposed event returns at once.
            IsDisposed = true;
            // Pending commands are aborted so that their awaiters complete instead of hanging. A copy
            // is walked: the receive thread may still be removing the command that just finished.
            _processingCommands.ToList().ForEach(command => command.Abort());
            _processingCommands.Clear();
            Transport?.Dispose();
            Log.Information("Disposed commands runner {CommandRunner}", this);
            // LegacyLantelinApi subscribes to this event and disposes itself in turn.
            Disposed?.Invoke(this);
        }

        /// <summary>
        /// Called when the transport is disposed independently. It unsubscribes from the transport,
        /// then disposes the runner so pending commands are aborted and the runner's own Disposed
        /// event fires.
        /// </summary>
        void OnTransportDisposed(IDisposableExtended sender)
        {
            if (Transport != null)
            {
                Transport.Disposed -= OnTransportDisposed;
            }

            Dispose();
        }

        #endregion
    }
}
