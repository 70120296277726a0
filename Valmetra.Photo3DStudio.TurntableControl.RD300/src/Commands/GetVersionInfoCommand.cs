/*
 * Reads the single firmware version register as a raw number and completes synchronously with
 * Success; ModbusVersionInfoProvider turns that number into a version string.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetVersionInfoCommand : ModbusCommandBase
    {
        private ushort _versionInfo;

        public ushort VersionInfo
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();

                return _versionInfo;
            }

            private set => _versionInfo = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            // No parsing happens here; the register value is kept as one ushort.
            VersionInfo = commandRunner.VersionInfoRegister.Value;

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}
