/*
 * Abstract Modbus turntable command: subclasses implement OnRun against a ModbusCommandRunner, and
 * Abort only sets the command's status to Aborted.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

internal abstract class ModbusCommandBase : TurntableCommandBase
{
    internal void Abort()
    {
        Status = TurntableCommandStatus.Aborted;
    }

    internal abstract Task OnRun(ModbusCommandRunner commandRunner);
}
