/*
 * Where captured images are stored; the attribute strings give the display label of each choice.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public enum CameraSaveMedia
    {
        [LocalizedEnum("Camera")]
        Camera,

        [LocalizedEnum("PC")]
        Host,

        [LocalizedEnum("Camera + PC")]
        Both
    }
}
