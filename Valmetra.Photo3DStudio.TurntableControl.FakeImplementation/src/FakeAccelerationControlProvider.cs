/*
 * Accepts any acceleration and returns a completed task at once, so setting acceleration on the
 * simulated turntable has no effect and raises no error.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    internal class FakeAccelerationControlProvider : IAccelerationControlProvider
    {
        public Task SetAcceleration(double degreesPerSecondSquared)
        {
            return Task.CompletedTask;
        }
    }
}
