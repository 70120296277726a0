/*
 * Fetches the firmware version of a legacy turntable once with the "i0" command and caches it for
 * every later call on this instance. The reply number n becomes the string "v" followed by n, so a
 * reply of 4 gives "v4". The rotation provider checks for that value when detecting the synchro
 * model.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    internal sealed class LegacyLantelinVersionInfoProvider : LantelinApiComponentBase, IVersionInfoProvider
    {
        private TurntableVersionInfo _cachedVersionInfo;
        
        public LegacyLantelinVersionInfoProvider(LegacyLantelinCommandRunner commandRunner) : base(commandRunner)
        {
        }

        public async Task<TurntableVersionInfo> GetVersionInfo()
        {
            // Concurrent first calls can each miss the cache and send their own query; the last
            // result stored is kept.
            if (_cachedVersionInfo != null)
            {
                return _cachedVersionInfo;
            }
            
            using (GetVersionInfoCommand command = new GetVersionInfoCommand())
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

                // Only the version string depends on the reply; description, model and the empty
                // list are fixed.
                TurntableVersionInfo newVersionInfo =
                    new TurntableVersionInfo($"v{command.VersionNumber}", "Old LANTELIN", TurntableModel.LantelinLegacy, new string[]{});
                _cachedVersionInfo = newVersionInfo;

                return newVersionInfo;
            }
        }
    }
}
