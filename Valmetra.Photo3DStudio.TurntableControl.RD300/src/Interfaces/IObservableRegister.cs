/*
 * A register with an address and a settable 16-bit value that raises ValueChanged.
 */
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;

public interface IObservableRegister
{
    ushort RegisterAddress { get; }

    ushort Value { set; get; }

    event TypedEventHandler<IObservableRegister, RegisterValueChangedEventArgs> ValueChanged;
}
