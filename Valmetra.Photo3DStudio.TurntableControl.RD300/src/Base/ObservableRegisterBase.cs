/*
 * Base for a turntable register that holds a 16-bit value at an address each subclass supplies. It
 * raises ValueChanged and then logs, but only when the stored value actually changes.
 */
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

internal abstract class ObservableRegisterBase : IObservableRegister
{
    private ushort _value;

    public abstract ushort RegisterAddress { get; }

    public ushort Value
    {
        get => _value;
        set
        {
            // Writing the same value again does nothing, so subscribers and the log see only real
            // changes, together with the old and new values.
            if (_value == value)
            {
                return;
            }

            ushort oldValue = _value;
            _value = value;

            ValueChanged?.Invoke(this, new RegisterValueChangedEventArgs(oldValue, value));

            Log.Information("Register {@Register} value changed", new { this.GetType().Name, RegisterAddress, Value });
        }
    }

    public event TypedEventHandler<IObservableRegister, RegisterValueChangedEventArgs>? ValueChanged;

    public override string ToString()
    {
        return $"{this.GetType().Name}: {Value:X8}";
    }

}
