namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl
{
    /// <summary>
    /// The axis changed last; with a fixed aspect ratio the other side follows it.
    /// </summary>
    public enum DragAxis
    {
        Horizontal,
        Vertical,
    }
}
