/*
 * Sends text commands over a message transport and matches each reply to the command that produced
 * it. Commands join a pending list under a lock before they are sent. Incoming "#command.response"
 * messages go to the pending command with the same string, while an empty command part marks a
 * global message that is raised as an event. Characters outside messages are checked against the
 * legacy-mode success reply. Two background loops poll the device and check reply timeouts, and
 * the end of either loop disposes the runner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	public sealed class LantelinCommandRunner : IDisposableExtended
	{
		public event TypedEventHandler<IDisposableExtended>? Disposed;

		public LantelinMessagesTransport Transport { get; }
		public bool IsDisposed { get; private set; }

		public LantelinCommandRunner(LantelinMessagesTransport transport)
		{
			Transport = transport;

			_processingCommands = new List<LantelinCommandBase>();
			_unexpectedInputBuffer = new StringBuilder();
			_disableLegacyModeResetEvent = new ManualResetEvent(false);
			_watchdogCancellationTokenSource = new CancellationTokenSource();
			_runCommandSyncRoot = new object();

			transport.Disposed += OnTransportDisposed;
			transport.MessageReceived += OnMessageReceived;
			transport.CharacterOutsideOfMessageReceived += OnCharacterOutsideOfMessageReceived;
		}

		internal event TypedEventHandler<LantelinCommandRunner, string>? GlobalMessageReceived;

		public override string ToString()
		{
			return $"{nameof(LantelinCommandRunner)} on transport \"{Transport}\"";
		}

		public void StartConnectionWatchdog()
		{
			// A steps-per-round query runs every four seconds as a keep-alive. Unwrap makes the
			// continuation wait for the whole async loop, so the runner is disposed whenever that
			// loop ends, whether it is cancelled or faulted.
			Task.Factory.StartNew(async () =>
				{
					var ct = _watchdogCancellationTokenSource.Token;

					while (!_watchdogCancellationTokenSource.Token.IsCancellationRequested)
					{
						ct.ThrowIfCancellationRequested();

						await Task.Delay(WatchdogCheckInterval, ct).ConfigureAwait(false);

						using var command = new GetStepsPerRoundCommand();
						await RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
					}
				}, _watchdogCancellationTokenSource.Token, TaskCreationOptions.LongRunning,
				TaskScheduler.Current).Unwrap()
				.ContinueWith(task => Dispose());

			// Every 100 ms, pending commands are checked against the 1.5 s reply timeout; when
			// this loop ends, the runner is also disposed.
			Task.Factory.StartNew(async () =>
				{
					var ct = _watchdogCancellationTokenSource.Token;

					while (!_watchdogCancellationTokenSource.Token.IsCancellationRequested)
					{
						ct.ThrowIfCancellationRequested();

						await Task.Delay(CommandResponseTimeoutCheckInterval, ct).ConfigureAwait(false);

						CheckCommandsTimeout();
					}
				}, _watchdogCancellationTokenSource.Token, TaskCreationOptions.LongRunning,
				TaskScheduler.Current).Unwrap()
				.ContinueWith(task => Dispose());
		}

		internal LantelinCommandBase RunCommand(LantelinCommandBase command)
		{
			// A command object that has already been run is rejected, so each instance is sent at
			// most once.
			if (command.Status != TurntableCommandStatus.NotRun)
			{
				throw new ArgumentException("Provided command not in NotRun state.");
			}

			lock (_runCommandSyncRoot)
			{
				this.ThrowIfDisposed();

				Log.Information("{Sender} is sending command {Command}", this, command);

				// The command is added before it is sent, under the same lock the receive handler
				// takes, so a fast reply always finds it in the list.
				_processingCommands.Add(command);
				Transport.SendCommand(command.CommandString);
			}

			return command;
		}

		internal Task WaitDisableLegacyModeAsync()
		{
			// Sends the bare "l" request without tracking it as a command. The wait on the reset
			// event uses a 2 s timeout for network transports and 200 ms otherwise.
			Transport.SendCommand("l");

			return Transport is LantelinNetworkMessagesTransport
				? _disableLegacyModeResetEvent.AsTask(DisableLegacyModeTimeoutNetwork)
				: _disableLegacyModeResetEvent.AsTask(DisableLegacyModeTimeoutDefault);
		}

		/// <summary>
		/// The interpolations yield the pattern \#(.*?)\. : a '#', a lazily captured command
		/// string, then the first '.' after it.
		/// </summary>
		private static readonly Regex CommandExtractionRegex = new Regex($@"\{'#'}(.*?)\{'.'}");

		private static readonly TimeSpan DisableLegacyModeTimeoutDefault = TimeSpan.FromMilliseconds(200);
		private static readonly TimeSpan DisableLegacyModeTimeoutNetwork = TimeSpan.FromMilliseconds(2000);

		private static readonly TimeSpan WatchdogCheckInterval = TimeSpan.FromMilliseconds(4000);
		private static readonly TimeSpan CommandResponseTimeout = TimeSpan.FromMilliseconds(1500);
		private static readonly TimeSpan CommandResponseTimeoutCheckInterval = TimeSpan.FromMilliseconds(100);

		private readonly List<LantelinCommandBase> _processingCommands;
		private readonly StringBuilder _unexpectedInputBuffer;
		private readonly ManualResetEvent _disableLegacyModeResetEvent;
		private readonly CancellationTokenSource _watchdogCancellationTokenSource;
		private readonly object _runCommandSyncRoot;

		private void CheckCommandsTimeout()
		{
			lock (_runCommandSyncRoot)
			{
				// Only commands still reporting NotRun are checked. The first one whose stopwatch
				// passes CommandResponseTimeout disposes the runner, and the method returns at
				// once because Dispose clears the list.
				foreach (var command in _processingCommands)
				{
					if (command.Status != TurntableCommandStatus.NotRun)
					{
						continue;
					}

					if (command.RunningTimeStopwatch.Elapsed > CommandResponseTimeout)
					{
						Dispose();
						return;
					}
				}
			}
		}

		private void OnCharacterOutsideOfMessageReceived(LantelinMessagesTransport sender, char ch)
		{
			const string disableLegacySuccessResponse = "#l.#Success#";

			// Line breaks are skipped. Every other character must extend a prefix of the success
			// text: after "#l" the next character must be '.'. A wrong character, or a buffer
			// longer than the text, throws.
			if (ch == '\r' || ch == '\n')
			{
				return;
			}

			_unexpectedInputBuffer.Append(ch);

			if (_unexpectedInputBuffer.Length > disableLegacySuccessResponse.Length)
			{
				throw new InvalidDataReceivedException(
					$"Received unexpected character outside of message, unexpected characters buffer contains \"{_unexpectedInputBuffer}\".");
			}

			if (disableLegacySuccessResponse[_unexpectedInputBuffer.Length - 1] != ch)
			{
				throw new InvalidDataReceivedException(
					$"Received unexpected character outside of message, unexpected characters buffer contains \"{_unexpectedInputBuffer}\".");
			}

			if (_unexpectedInputBuffer.Length == disableLegacySuccessResponse.Length)
			{
				_disableLegacyModeResetEvent.Set();
			}
		}

		private void OnMessageReceived(LantelinMessagesTransport sender, string message)
		{
			Log.Information("{CommandRunner} received message {Message} from {Sender}", this, message, sender);

			// A failed legacy-mode reply also releases the wait, so the caller continues in either
			// case.
			if (message == "#l.Failed")
			{
				_disableLegacyModeResetEvent.Set();
				return;
			}

			if (message.Contains("Assertion failed"))
			{
				throw new FirmwareAssertionFailedException(message);
			}

			Match messageMatch = CommandExtractionRegex.Match(message);

			// For "#r.OK" the match "#r." starts at index 0 and is 3 characters long against a
			// message of 5, giving command "r" and response "OK". A message that does not start
			// with the pattern, or has nothing after the '.', throws.
			bool commandIsCorrect = messageMatch.Index == 0;
			bool messageIsCorrect = messageMatch.Length != message.Length;
			bool messageCorrect = messageMatch.Success && commandIsCorrect && messageIsCorrect;

			if (!messageCorrect)
			{
				throw new InvalidDataReceivedException("Received invalid message: \"" + message + "\"");
			}

			var commandString = messageMatch.Groups[1].Value;
			var responseString = message.Substring(messageMatch.Length);

			// A message such as "#.CurrentSteps:…" has an empty command part and goes to
			// GlobalMessageReceived.
			if (commandString == string.Empty)
			{
				GlobalMessageReceived?.Invoke(this, responseString);
			}
			else
			{
				lock (_runCommandSyncRoot)
				{
					// Only the earliest pending command with a matching string gets the response,
					// and it stays pending until it reports finished. The break after Remove stops
					// enumeration of the changed list.
					foreach (var command in _processingCommands)
					{
						if (command.CommandString != commandString)
						{
							continue;
						}

						command.OnMessageReceived(responseString);

						if (!command.IsFinished())
						{
							break;
						}

						_processingCommands.Remove(command);
						break;
					}
				}
			}
		}

		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			// The flag is set first, so re-entrant calls from the transport's Disposed event or a
			// loop continuation return at once.
			IsDisposed = true;

			_watchdogCancellationTokenSource.Cancel();

			_processingCommands.ForEach(command => command.Abort());
			_processingCommands.Clear();

			Transport?.Dispose();

			this.LogFinishedDisposing();

			Disposed?.Invoke(this);
			// Setting the event after Disposed is raised releases any pending legacy-mode wait
			// before the event is closed.
			_disableLegacyModeResetEvent.Set();
			_disableLegacyModeResetEvent.Close();
		}

		private void OnTransportDisposed(IDisposableExtended sender)
		{
			if (Transport != null)
			{
				// Unsubscribing first means the transport disposal inside Dispose cannot call this
				// handler again.
				Transport.Disposed -= OnTransportDisposed;
			}

			Dispose();
		}
	}
}
