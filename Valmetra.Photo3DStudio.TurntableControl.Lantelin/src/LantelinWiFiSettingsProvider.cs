/*
 * Wraps device commands for the accumulated step counter and for passing raw text to the ESP8266
 * module. Each method creates its command, runs it through the shared command runner, waits for
 * completion and disposes it before returning. Results are read from properties that the command
 * fills while it runs.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    internal sealed class LantelinWiFiSettingsProvider : LantelinApiComponentBase, IWiFiSettingsProvider
    {
        public LantelinWiFiSettingsProvider(LantelinCommandRunner commandRunner) : base(commandRunner)
        {
        }

        public async Task ResetAccumulatedStepsCount()
        {
            using var command = new ResetAccumulatedStepsCountCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task<ulong> GetAccumulatedStepsCount()
        {
            using var command = new GetAccumulatedStepsCountCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            return command.AccumulatedStepsCount;
        }

        public async Task SetCustomEsp8266CommandsDelay(uint delay)
        {
            using var command = new SetCustomEsp8266CommandsDelayCommand(delay);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task ExecuteCustomEsp8266CommandAppendNewline(string esp8266Command)
        {
            // The two ESP8266 methods differ only in the command name sent; in both, the caller's
            // text follows the colon as is.
            using var command = new ExecuteCustomEsp8266CommandCommandAppendNewline(esp8266Command);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task ExecuteCustomEsp8266Command(string esp8266Command)
        {
            using var command = new ExecuteCustomEsp8266CommandCommand(esp8266Command);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }
    }
}
