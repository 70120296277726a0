/*
 * Exposes one empty public static method whose call changes no state.
 */
namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Files
{
    public static class CameraLibraryFilesIncludeHelper
    {
        /// <summary>Does nothing.</summary>
        public static void TriggerCompileInclude()
        {
        }
    }
}
