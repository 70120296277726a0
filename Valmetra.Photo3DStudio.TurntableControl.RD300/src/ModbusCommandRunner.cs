/*
 * Runs turntable commands against a fixed set of device registers that it creates and hands to a
 * Modbus listener for polling. RunCommand calls a command's OnRun and keeps the command in a
 * shared list until it finishes. When the polled IsRotating or IsCancellationRequested register
 * changes, the list is walked, rotate or cancel commands get the new flags, and finished commands
 * are dropped. Commands send values through WriteRegistersAsync, which forwards to the listener.
 * Disposing the runner, or the listener being disposed, aborts every command still in the list.
 */
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Commands;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;
using static Valmetra.Photo3DStudio.TurntableControl.RD300.Registers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300
{
    /// <summary>
    /// Class responsible for execution of modbus commands.
    /// </summary>
    public sealed class ModbusCommandRunner : IDisposableExtended
    {
        /// <summary>
        /// Holds commands that were started but have not finished. Every access takes a lock on
        /// this list, because callers of RunCommand, register change handlers raised from polling,
        /// and Dispose all touch it.
        /// </summary>
        private readonly List<ModbusCommandBase> _processingCommands;

        /// <summary>
        /// Modbus listener that is powering the command runner.
        /// </summary>
        public readonly IModbusListener ModbusListener;

        /// <summary>
        /// There is one object per device register. Commands read and write them through the
        /// runner, and the listener fills in their values on each poll.
        /// </summary>
        internal readonly VersionInfo VersionInfoRegister;
        internal readonly StepsPerRound StepsPerRoundRegister;
        internal readonly MaxAllowedSpeed MaxAllowedSpeedRegister;
        internal readonly InitialSpeed InitialSpeedRegister;
        internal readonly CurrentStepsLower CurrentStepsLowerRegister;
        internal readonly CurrentStepsHigher CurrentStepsHigherRegister;
        internal readonly TargetSpeed TargetSpeedRegister;
        internal readonly Acceleration AccelerationRegister;
        internal readonly RotateStepsLower RotateStepsLowerRegister;
        internal readonly RotateStepsHigher RotateStepsHigherRegister;
        internal readonly RotationDirection RotationDirectionRegister;
        internal readonly StartRotation StartRotationRegister;
        internal readonly IsRotating IsRotatingRegister;
        internal readonly IsCancellationRequested IsCancellationRequestedRegister;
        internal readonly LasersEnabledRegister LasersEnabledRegister;

        /// <summary>
        /// Creates new instance of <see cref="ModbusCommandRunner"/>.
        /// </summary>
        /// <param name="modbusListener">Modbus listener that is powering the runner.</param>
        public ModbusCommandRunner(IModbusListener modbusListener)
        {
            ModbusListener = modbusListener;
            _processingCommands = new List<ModbusCommandBase>();
            
            // This handler lets a listener that shuts down on its own, for example after a failed
            // poll, also tear down the runner and abort pending commands.
            ModbusListener.Disposed += OnModbusListenerDisposed;

            VersionInfoRegister = new VersionInfo();
            StepsPerRoundRegister = new StepsPerRound();
            MaxAllowedSpeedRegister = new MaxAllowedSpeed();
            InitialSpeedRegister = new InitialSpeed();
            CurrentStepsLowerRegister = new CurrentStepsLower();
            CurrentStepsHigherRegister = new CurrentStepsHigher();
            TargetSpeedRegister = new TargetSpeed();
            AccelerationRegister = new Acceleration();
            RotateStepsLowerRegister = new RotateStepsLower();
            RotateStepsHigherRegister = new RotateStepsHigher();
            RotationDirectionRegister = new RotationDirection();
            StartRotationRegister = new StartRotation();
            IsRotatingRegister = new IsRotating();
            IsCancellationRequestedRegister = new IsCancellationRequested();
            LasersEnabledRegister = new LasersEnabledRegister();

            // Only these two registers drive command progress; changes in the other registers get
            // no handling here.
            IsRotatingRegister.ValueChanged += OnIsRotatingRegisterValueChanged;
            IsCancellationRequestedRegister.ValueChanged += OnIsCancellationRequestedRegisterValueChanged;

            // The listener reads the registers in the order of this array. Their addresses must
            // run one after another in this order, or the listener disposes itself and the
            // exception escapes from this constructor.
            ModbusListener.AddRegistersToObserve(
                new IObservableRegister[]
                    {
                        VersionInfoRegister,
                        StepsPerRoundRegister,
                        MaxAllowedSpeedRegister,
                        InitialSpeedRegister,
                        CurrentStepsLowerRegister,
                        CurrentStepsHigherRegister,
                        TargetSpeedRegister,
                        AccelerationRegister,
                        RotateStepsLowerRegister,
                        RotateStepsHigherRegister,
                        RotationDirectionRegister,
                        StartRotationRegister,
                        IsRotatingRegister,
                        IsCancellationRequestedRegister,
                        LasersEnabledRegister
                    });
        }

        /// <summary>
        /// Starts the command and returns the same object, so callers await its completion through
        /// the returned interface.
        /// </summary>
        internal ITurntableCommand RunCommand(ModbusCommandBase command)
        {
            // A command object can run only once. A started or finished command is rejected before
            // anything is sent to the device.
            if (command.Status != TurntableCommandStatus.NotRun)
                throw new ArgumentException("Provided command not in NotRun state.");
            
            Log.Information("Running command {Command}", command);

            // OnRun may finish the command at once, in which case it is never tracked and nothing
            // waits for a register change. A failed OnRun (a Modbus error) aborts the command, so
            // its waiters are released with the error.
            command.OnRun(this).ContinueWith(task =>
                {
                    Log.Warning(task.Exception, "Command {Command} failed", command);
                    command.Abort();
                }, TaskContinuationOptions.OnlyOnFaulted);

            // The IsFinished check and the Add share one lock, so a command is tracked only while
            // it can still react to register changes.
            lock (_processingCommands)
                if (!command.IsFinished())
                    _processingCommands.Add(command);
            return command;
        }

        /// <summary>
        /// Commands call this to send values, and the listener serialises these writes with its
        /// polling reads.
        /// </summary>
        internal Task WriteRegistersAsync(params (IObservableRegister, ushort)[] registers)
        {
            return ModbusListener.WriteRegistersAsync(registers);
        }

        private void OnIsRotatingRegisterValueChanged(
            IObservableRegister sender,
            RegisterValueChangedEventArgs registerValueChangedEventArgs)
        {
            // Finished commands are gathered here and removed in a second pass, because removing
            // from a List while it is being enumerated throws InvalidOperationException.
            List<ModbusCommandBase> commandsToBeRemoved = new List<ModbusCommandBase>();
            lock (_processingCommands)
            foreach (ModbusCommandBase command in _processingCommands)
            {
                // Both flags are read from the registers at handling time, not from the event
                // arguments. A rotate command therefore sees the current cancellation state
                // together with the rotation state.
                if (command is RotateStepsCommand rotateStepsCommand)
                    rotateStepsCommand.OnIsRotatingChanged(IsRotatingRegister.IsTrue, IsCancellationRequestedRegister.IsTrue);

                // Any finished command is pruned here, not just rotate commands, so commands that
                // finished by other means also leave the list.
                if (command.IsFinished())
                    commandsToBeRemoved.Add(command);
            }

            lock (_processingCommands)
                foreach (ModbusCommandBase commandBase in commandsToBeRemoved)
                    _processingCommands.Remove(commandBase);
        }

        private void OnIsCancellationRequestedRegisterValueChanged(
            IObservableRegister sender,
            RegisterValueChangedEventArgs e)
        {
            List<ModbusCommandBase> commandsToBeRemoved = new List<ModbusCommandBase>();
            lock (_processingCommands)
            foreach (ModbusCommandBase command in _processingCommands)
            {
                // Only cancel commands react to this register; rotate commands are informed
                // through the IsRotating handler.
                if (command is CancelRotationCommand cancelRotationCommand)
                    cancelRotationCommand.OnIsCancellationRequestedChanged(IsCancellationRequestedRegister.IsTrue);

                if (command.IsFinished())
                    commandsToBeRemoved.Add(command);
            }

            lock (_processingCommands)
                foreach (ModbusCommandBase commandBase in commandsToBeRemoved)
                    _processingCommands.Remove(commandBase);
        }

        #region public

        /// <inheritdoc />
        public bool IsDisposed { get; private set; }
        /// <inheritdoc />
        public event TypedEventHandler<IDisposableExtended> Disposed;

        /// <inheritdoc />
        public void Dispose()
        {
            // Dispose can be reached twice, once directly and once through the listener's Disposed
            // event. This flag makes the second call return at once.
            if (IsDisposed)
                return;

            // The flag is set before the listener is disposed, so the re-entrant call from
            // OnModbusListenerDisposed stops at the check above.
            IsDisposed = true;

            lock (_processingCommands)
            {
                // Aborting releases anyone still waiting on a pending command. The list is then
                // cleared, so later register events find nothing to process.
                _processingCommands.ForEach(command => { command.Abort(); });
                _processingCommands.Clear();
            }
            ModbusListener?.Dispose();

            Log.Information("Disposed commands runner {CommandRunner}", this);

            Disposed?.Invoke(this);
        }

        private void OnModbusListenerDisposed(IDisposableExtended sender)
        {
            // Unsubscribing first keeps this handler from running again for the same listener.
            if (ModbusListener != null)
                ModbusListener.Disposed -= OnModbusListenerDisposed;
            Dispose();
        }

        #endregion
    }
}
