/*
 * Carries the previous and the new raw 16-bit value of a register for a change event; both values
 * are fixed at construction.
 */
using System;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces
{
    public class RegisterValueChangedEventArgs : EventArgs
    {
        public readonly ushort OldValue;
        public readonly ushort NewValue;

        public RegisterValueChangedEventArgs(ushort oldValue, ushort newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
