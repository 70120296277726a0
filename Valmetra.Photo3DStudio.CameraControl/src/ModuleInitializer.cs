namespace Valmetra.Photo3DStudio.CameraControl
{
    // ReSharper disable once UnusedType.Global -- Implicitly triggers usage of the type on assembly load
    public static class ModuleInitializer
    {
        /// <summary>
        /// Touches the EDSDK helper type so its library files are included with this assembly.
        /// </summary>
        public static void Initialize()
        {
            EDSDK.Files.CameraLibraryFilesIncludeHelper.TriggerCompileInclude();
        }
    }
}
