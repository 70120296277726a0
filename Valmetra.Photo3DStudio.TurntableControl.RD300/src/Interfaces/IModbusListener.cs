/*
 * Contract for a Modbus connection to one slave address: it tracks a set of observable registers,
 * writes register and value pairs, and lets callers await the next register update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NModbus;
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;

public interface IModbusListener : IDisposableExtended
{
    IModbusMaster ModbusMaster { get; }

    byte SlaveAddress { get; }

    void AddRegistersToObserve(IEnumerable<IObservableRegister> registerDescriptors);

    Task WriteRegistersAsync(params (IObservableRegister register, ushort value)[] registers);

    Task WaitNextRegistersUpdateAsync();
}
