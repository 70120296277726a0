/*
 * Returns one fixed TurntableVersionInfo with an empty list, built once per provider. Every call
 * yields the same instance, and nothing is read from a device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    internal sealed class FakeVersionInfoProvider : IVersionInfoProvider
    {
        private TurntableVersionInfo _cachedVersionInfo = new TurntableVersionInfo("Fake", "LANTELIN/RD (old)", TurntableModel.Lantelin, new List<string>());

        public Task<TurntableVersionInfo> GetVersionInfo()
        {
            return Task.FromResult(_cachedVersionInfo);
        }
    }
}
