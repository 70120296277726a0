/*
 * Supplies one fixed crane description built in the constructor, and every call returns that same
 * instance.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl;

namespace Valmetra.Photo3DStudio.CraneControl.FakeImplementation
{
    public class FakeCraneInfoProvider : ICraneInfoProvider
    {
        private readonly CraneInfo _craneInfo;

        public FakeCraneInfoProvider()
        {
            _craneInfo = new CraneInfo("V1", "PHM-000764", "Fake", 200, 920);
        }

        public Task<CraneInfo> GetCraneInfo()
        {
            // The task is already completed, so callers can read Result without blocking.
            return Task.FromResult(_craneInfo);
        }
    }
}
