/*
 * Reads and sets the state of two lasers whose flags share one device register. Every query runs a
 * fresh read command and waits for it. Each setter reads the current flags, changes only its own,
 * and writes the whole value back with a second command, so the other laser keeps the state it had
 * at that read.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Commands;
using static Valmetra.Photo3DStudio.TurntableControl.RD300.Registers;
using static Valmetra.Photo3DStudio.TurntableControl.RD300.Registers.LasersEnabledRegister;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300
{
    internal sealed class ModbusLaserControlProvider : ModbusTurntableApiComponentBase, ILaserControlProvider
    {
        public ModbusLaserControlProvider(ModbusCommandRunner commandRunner) : base(commandRunner)
        {
        }

        #region public

        public async Task<bool> IsFirstLaserEnabled()
        {
            // Each query reaches the device through a new command rather than a stored value.
            BitInfo result = await GetCurrentLasersState().ConfigureAwait(false);
            return result.IsFirstLaserEnabled;
        }

        public async Task<bool> IsSecondLaserEnabled()
        {
            BitInfo result = await GetCurrentLasersState().ConfigureAwait(false);
            return result.IsSecondLaserEnabled;
        }

        public async Task SetFirstLaserEnabled(bool enabled)
        {
            BitInfo result = await GetCurrentLasersState().ConfigureAwait(false);

            result.IsFirstLaserEnabled = enabled;
            using var command = new SetLasersEnabledCommand(result);
            // Awaiting completion lets a write that failed while running reach the caller of this
            // method.
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task SetSecondLaserEnabled(bool enabled)
        {
            BitInfo result = await GetCurrentLasersState().ConfigureAwait(false);

            result.IsSecondLaserEnabled = enabled;
            using var command = new SetLasersEnabledCommand(result);
            // The write holds both flags, and the second laser's flag is the only one changed from
            // the value just read.
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        #endregion

        #region private

        private async Task<BitInfo> GetCurrentLasersState()
        {
            // The command is disposed at method exit, after LasersInfo has been read out.
            using var command = new GetLasersEnabledCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            return command.LasersInfo;
        }

        #endregion
    }
}
