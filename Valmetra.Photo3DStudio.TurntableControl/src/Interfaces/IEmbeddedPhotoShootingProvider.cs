/*
 * Sets the start angle and the degrees between photos, shoots a requested number of photos, and
 * reports whether shooting is active.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IEmbeddedPhotoShootingProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task<bool> GetIsShootingPhotos();

    Task SetPhotoShootingStartAngle(double degrees);

    Task SetPhotoShootingDegreesPerPhoto(double degrees);

    Task<int> ShootPhotos(int numberOfPhotos);
  }
}
