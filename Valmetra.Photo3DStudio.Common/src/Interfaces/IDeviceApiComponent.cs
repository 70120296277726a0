namespace Valmetra.Photo3DStudio.Common.Interfaces
{
    /// <summary>
    /// Marks a feature component of a device API (rotation, live view, crane movement, ...).
    /// </summary>
    public interface IDeviceApiComponent
    {
    }
}
