/*
 * Accepts an engine enable or disable request and returns a completed task at once. It keeps no
 * state, so the call changes nothing.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    internal class FakeEngineLockControlProvider : IEngineLockControlProvider
    {
        public Task SetEngineEnabled(bool enabled)
        {
            return Task.CompletedTask;
        }
    }
}
