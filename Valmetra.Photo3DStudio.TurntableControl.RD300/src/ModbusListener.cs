/*
 * Polls a Modbus device's holding registers on a background loop, stores the values in the
 * observed register objects, and writes register values on request. Registers must be added with
 * consecutive addresses, so one read from the first address fills them all by position. Polling
 * reads and writes share a one-slot semaphore, so requests never overlap on the Modbus master. An
 * event is set after each successful poll for waiters to await. A failed poll ends the loop and
 * disposes the listener, which raises Disposed for its owners.
 */
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;
using NModbus;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300
{
    /// <summary>
    /// Class responsible for registers observation and listing.
    /// </summary>
    public sealed class ModbusListener : IModbusListener
    {
        /// <summary>
        /// This is the pause after each poll, so a full cycle takes this time plus the time of the
        /// read itself.
        /// </summary>
        private const int UpdateIntervalMilliseconds = 200;
        
        /// <summary>
        /// Registers stay in the order they were added. Index i receives the i-th word of each
        /// block read, which is why addresses must be consecutive.
        /// </summary>
        private readonly List<IObservableRegister> _observedRegisters;
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// It lets one Modbus transaction run at a time, so the polling thread and async writers
        /// never use the master together. It is also held while the observed list is extended.
        /// </summary>
        private readonly SemaphoreSlim _readWriteSemaphoreSlim;
        /// <summary>
        /// Signalled after each completed poll; as an auto-reset event it returns to unset once a
        /// waiter is released.
        /// </summary>
        private readonly AutoResetEvent _registersUpdatedResetEvent;

        /// <summary>
        /// The ModbusMaster that is used to communicate with the device.
        /// </summary>
        public IModbusMaster ModbusMaster { get; }

        /// <summary>
        /// Creates new instance of modbus listener.
        /// </summary>
        /// <param name="modbusMaster">The ModbusMaster that is used to communicate with the device.</param>
        public ModbusListener(IModbusMaster modbusMaster)
        {
            ModbusMaster = modbusMaster;
            
            _observedRegisters = new List<IObservableRegister>();
            _cts = new CancellationTokenSource();
            _readWriteSemaphoreSlim = new SemaphoreSlim(1, 1);
            _registersUpdatedResetEvent = new AutoResetEvent(false);

            // Polling starts in the constructor while the list is still empty, so each pass
            // returns at once until registers are added.
            StartListening();
        }

        #region private

        /// <summary>
        /// Every request goes to slave address 1.
        /// </summary>
        public byte SlaveAddress => 1;

        private void StartListening()
        {
            // LongRunning gives the loop its own thread, because it blocks synchronously on the
            // semaphore and on the delay.
            Task.Factory
                .StartNew(() =>
                              {
                                  while (!_cts.Token.IsCancellationRequested)
                                  {
                                      UpdateObservedRegisters();
                                      Task.Delay(UpdateIntervalMilliseconds).Wait();
                                  }
                              },
                          TaskCreationOptions.LongRunning)
                .ContinueWith(task =>
                                  {
                                      // This runs when the loop exits, either through cancellation
                                      // or through an exception from a poll. Either way the
                                      // listener is disposed; after a normal Dispose, this second
                                      // call returns at the IsDisposed check.
                                      if (task.Exception != null)
                                          Log.Warning(task.Exception, "Modbus listener in {ModbusListener} thrown an exception", this);
                                      Dispose();
                                  });
        }

        private void UpdateObservedRegisters()
        {
            // With nothing to observe, no request is sent.
            if (_observedRegisters.Count <= 0)
                return;

            _readWriteSemaphoreSlim.Wait();
            try
            {
                // One block read covers every observed register. Example: with registers at 100,
                // 101 and 102, this reads three values starting at 100 and assigns them in that
                // order.
                ushort[] response = ModbusMaster.ReadHoldingRegisters(
                    SlaveAddress,
                    _observedRegisters[0].RegisterAddress,
                    (ushort)_observedRegisters.Count);

                // A reply of the wrong length would misalign values and registers. The exception
                // ends the polling loop, and so disposes the listener.
                if (response.Length != _observedRegisters.Count)
                    throw new InvalidDataReceivedException("Invalid amount of data received");

                for (int i = 0; i < response.Length; i++)
                    _observedRegisters[i].Value = response[i];

                // The event is set only once all values are stored, so a failed read leaves
                // waiters waiting.
                _registersUpdatedResetEvent.Set();
            }
            finally
            {
                _readWriteSemaphoreSlim.Release();
            }
        }

        public override string ToString()
        {
            return $"{nameof(ModbusListener)} on {ModbusMaster}";
        }

        #endregion

        #region IModbusListener

        public void AddRegistersToObserve(IEnumerable<IObservableRegister> registerDescriptors)
        {
            // Returns true when each address is one more than the one before; a list of zero or
            // one address counts as sequential.
            bool IsSequential(ushort[] array)
            {
                return array.Zip(array.Skip(1), (a, b) => a + 1 == b).All(x => x);
            }

            bool sequential;
            _readWriteSemaphoreSlim.Wait();
            try
            {
                // The new registers are appended before the check, and the check covers the whole
                // list. Registers from earlier calls must therefore lead directly into the new
                // ones.
                _observedRegisters.AddRange(registerDescriptors);
                sequential = IsSequential(_observedRegisters.Select(r => r.RegisterAddress).ToArray());
            }
            finally
            {
                _readWriteSemaphoreSlim.Release();
            }
            // A non-consecutive set makes the listener unusable. It is disposed, which also
            // disposes the Modbus master, before the exception is thrown.
            if (!sequential)
            {
                Dispose();
                throw new ArgumentException("Registers adresses are not sequentional. It is not supported.");
            }
        }

        public async Task WriteRegistersAsync(params (IObservableRegister, ushort)[] registers)
        {
            // The log shows each register's current local value next to the value about to be
            // written, and it runs even for an empty call.
            Log.Information("Writing registers {@Registers}", registers.Select(r => (new {RegisterType = r.Item1.GetType().Name, r.Item1.RegisterAddress, RegisterValue = r.Item1.Value}, r.Item2)));
            if (registers.Length == 0)
                return;

            await _readWriteSemaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // A single value uses the single-register function; larger sets go through the
                // block writes below.
                if (registers.Length == 1)
                {
                    (IObservableRegister register, ushort value) = registers[0];
                    await ModbusMaster.WriteSingleRegisterAsync(SlaveAddress, register.RegisterAddress, value).ConfigureAwait(false);
                }
                else
                {
                    // Splits the arguments into runs where each entry's address is one more than
                    // the previous entry's, and sends each run as one block write. Example:
                    // addresses 5, 6 and 9 give a write of two values at 5, then one value at 9.
                    // Only neighbours in argument order are merged; the array is not sorted.
                    int lastStart = 0;
                    for (int regIndex = 1; regIndex <= registers.Length; regIndex++)
                    {
                        IObservableRegister register = registers[regIndex - 1].Item1;
                        // Past the end of the array this is null, which forces the last run to be
                        // written.
                        var nextRegister = regIndex < registers.Length ? registers[regIndex].Item1 : null;

                        if (nextRegister == null || nextRegister.RegisterAddress != register.RegisterAddress + 1)
                        {
                            IObservableRegister startRegister = registers[lastStart].Item1;
                            ushort[] valuesToWrite = registers.Skip(lastStart).Take(regIndex - lastStart).Select(r => r.Item2).ToArray();
                            await ModbusMaster.WriteMultipleRegistersAsync(SlaveAddress, startRegister.RegisterAddress,
                                                                     valuesToWrite).ConfigureAwait(false);
                            // The next run starts at the entry that broke the sequence.
                            lastStart = regIndex;
                        }
                    }
                }

                // Local values change only after every write has succeeded, so callers see the new
                // values without waiting for the next poll.
                foreach ((IObservableRegister register, ushort value) in registers)
                {
                    register.Value = value;
                }
            }
            finally
            {
                _readWriteSemaphoreSlim.Release();
            }
        }

        public Task WaitNextRegistersUpdateAsync()
        {
            // Completion is driven by the event set at the end of each successful poll.
            return _registersUpdatedResetEvent.AsTask();
        }

        #region public

        /// <inheritdoc />
        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            // Cancelling stops the polling loop at its next check. The loop's continuation then
            // calls Dispose again, which returns at the flag.
            _cts.Cancel();
            ModbusMaster.Dispose();
            _readWriteSemaphoreSlim.Dispose();
            _registersUpdatedResetEvent.Dispose();

            Log.Information("Disposed ModbusListener {ModbusListener}", this);

            // Owners such as the command runner subscribe here so they shut down together with the
            // listener.
            Disposed?.Invoke(this);
        }

        /// <inheritdoc />
        public bool IsDisposed { get; private set; }
        /// <inheritdoc />
        public event TypedEventHandler<IDisposableExtended> Disposed;

        #endregion

        #endregion
    }
}
