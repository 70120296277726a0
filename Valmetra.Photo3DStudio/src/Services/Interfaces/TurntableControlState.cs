/*
 * States of the turntable controller: disconnected, ready, starting, rotating and cancelling a
 * rotation, with variants that carry a pending cancel or new start, plus setting the engine lock
 * and shooting photos.
 */
namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public enum TurntableControlState
    {
        Disconnected,
        Connected,
        Ready,
        StartingRotation,
        StartingRotation_WantCancel,
        StartingRotation_WantCancelAndStartNew,
        Rotating,
        StartingCancellingRotation,
        StartingCancellingRotation_WantStartNew,
        CancellingRotation,
        CancellingRotation_WantStartNew,
        SettingEngineLocked,
        ShootingPhotos,
    }
}
