using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.CraneControl.Interfaces
{
    /// <summary>
    /// Exposes the crane's identification and allowed position range as one of the turntable API
    /// components.
    /// </summary>
    public interface ICraneInfoProvider : ITurntableApiComponent
    {
        /// <summary>
        /// Returns Crane Info.
        /// </summary>
        /// <returns>Task with the Crane Info.</returns>
        Task<CraneInfo> GetCraneInfo();
    }
}
