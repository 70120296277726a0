/*
 * Base for API components that share one ModbusCommandRunner, which is passed in at construction
 * and is read-only to subclasses.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Base
{
    internal abstract class ModbusTurntableApiComponentBase
    {
        protected ModbusTurntableApiComponentBase(ModbusCommandRunner commandRunner)
        {
            CommandRunner = commandRunner;
        }

        protected ModbusCommandRunner CommandRunner { get; }
    }
}
