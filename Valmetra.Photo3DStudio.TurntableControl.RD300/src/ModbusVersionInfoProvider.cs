/*
 * Reads the firmware version register through GetVersionInfoCommand and wraps the raw number in a
 * TurntableVersionInfo fixed to the RD300 model.
 */
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300
{
    /// <summary>
    /// Provides access to firmware version information.
    /// </summary>
    internal sealed class ModbusVersionInfoProvider : ModbusTurntableApiComponentBase, IVersionInfoProvider
    {
        public ModbusVersionInfoProvider(ModbusCommandRunner commandRunner) : base(commandRunner)
        {
            
        }

        /// <inheritdoc />
        /// <exception cref="Extensions.TurntableCommandException"></exception>
        public async Task<TurntableVersionInfo> GetVersionInfo()
        {
            using (var command = new GetVersionInfoCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

                // The value is read inside the using block, so the guarded property is taken
                // before the command is disposed.
                var versionInfo = command.VersionInfo;

                // The number is appended to a fixed prefix, so a register value of 12 gives
                // "RD300v12"; the last argument is always an empty string array.
                return new TurntableVersionInfo($"RD300v{versionInfo}", "RD300",
                    TurntableModel.RD300, Enumerable.Empty<string>().ToArray());
            }
        }
    }
}
