using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Common.Interfaces
{
    /// <summary>
    /// A device API whose features are exposed as components found by their interface.
    /// </summary>
    public interface IComponentBasedDeviceApi : IDisposableExtended
    {
        Task Initialize();

        /// <summary>
        /// Returns the component that implements <typeparamref name="T"/>, or null when the device has none.
        /// </summary>
        T GetComponent<T>() where T : class;

        bool HasComponent<T>() where T : class;
    }
}
