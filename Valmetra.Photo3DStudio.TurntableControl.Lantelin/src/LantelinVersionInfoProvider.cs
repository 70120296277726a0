/*
 * Reads the firmware version string once per provider and caches the parsed result. A reply of
 * exactly MFTv1 maps to a fixed Lantelin entry. Any other reply is split on whitespace into the
 * firmware version, a driver-type token and the remaining tokens as extra fields.
 */
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    internal sealed class LantelinVersionInfoProvider : LantelinApiComponentBase, IVersionInfoProvider
    {
        private TurntableVersionInfo? _cachedVersionInfo;

        public LantelinVersionInfoProvider(LantelinCommandRunner commandRunner) : base(commandRunner)
        {
        }

        private static TurntableModel GetTurntableModel(string turntableModelString)
        {
            // Matching is exact and case-sensitive; any name not listed, including an empty one,
            // yields TurntableModel.Unknown.
            return turntableModelString switch
            {
                "LANTELIN"      => TurntableModel.Lantelin,
                "LANTELIN100"   => TurntableModel.Lantelin100,
                "LowTable" => TurntableModel.LowTable,
                "RD120"    => TurntableModel.RD120,
                "SX60"     => TurntableModel.SX60,
                _          => TurntableModel.Unknown
            };
        }

        public async Task<TurntableVersionInfo> GetVersionInfo()
        {
            if (_cachedVersionInfo != null)
                return _cachedVersionInfo;

            using var command = new GetVersionInfoCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

            if (command.VersionString == "MFTv1")
            {
                _cachedVersionInfo = new TurntableVersionInfo("MFTv1", "MFTv1", TurntableModel.Lantelin, new string[0]);
            }
            else
            {
                // Split with no arguments splits on any whitespace and keeps empty entries, and a
                // reply with fewer than two tokens makes tokens[1] throw.
                var tokens = command.VersionString.Split();
                var fwVersion = tokens[0];
                // Example: the reply fw STEP_MOTOR_DRIVER_TYPE=RD120 extra gives version fw,
                // driver RD120, model RD120 and one extra field, extra.
                var driverStepMotorDriverType = tokens[1].Replace("STEP_MOTOR_DRIVER_TYPE=", string.Empty);
                var turntableModel = GetTurntableModel(driverStepMotorDriverType);
                _cachedVersionInfo = new TurntableVersionInfo(fwVersion, driverStepMotorDriverType, turntableModel, tokens.Skip(2).ToArray());
            }

            return _cachedVersionInfo;
        }
    }
}
