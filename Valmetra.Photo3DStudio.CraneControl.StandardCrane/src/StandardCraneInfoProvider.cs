/*
 * Fetches crane info with one "i" command and caches it for the provider's lifetime. Version,
 * serial number and limits come from the command, while the model string is always "K-1xx".
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane
{
    internal sealed class StandardCraneInfoProvider : StandardCraneApiComponentBase
        , ICraneInfoProvider
    {
        private CraneInfo? _cachedInfo;

        public StandardCraneInfoProvider(StandardCraneCommandRunner commandRunner) : base(commandRunner)
        {
        }

        public async Task<CraneInfo> GetCraneInfo()
        {
            // Once the cache is set, no command is sent again.
            if (_cachedInfo != null)
            {
                return _cachedInfo;
            }

            // The using declaration disposes the command at method exit, after its values have
            // been read.
            using var cmd = new GetCraneInfoCommand();
            await CommandRunner.RunCommand(cmd).WaitFinishAsync().ConfigureAwait(false);

            // The getters throw unless the command succeeded, so a failed fetch leaves the cache
            // empty and the next call retries. Limits that never arrived become 0.
            CraneInfo info = new CraneInfo(cmd.Version, cmd.SerialNumber, "K-1xx", cmd.MinPosition, cmd.MaxPosition);
            _cachedInfo = info;

            return info;
        }
    }
}
