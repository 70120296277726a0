/*
 * Holds shooting settings, and derives from them the arc length in steps, whether that arc is a
 * full turn, and the frame count per row.
 */
namespace Valmetra.Photo3DStudio.Core.Models
{
    public class PhotoShootingBackgroundProcessParameters
    {
        public bool ShouldInverseRotation { get; set; }
        public int StepsPerRound { get; set; }
        public int FirstPhotoPositionSteps { get; set; }
        public int LastPhotoPositionSteps { get; set; }
        public int PhotoShootingSteps => LastPhotoPositionSteps - FirstPhotoPositionSteps;
        public bool Is360 => PhotoShootingSteps == StepsPerRound;
        public int LowCranePositionDegrees { get; set; }
        public int HighCranePositionDegrees { get; set; }
        /// <summary>
        /// Example: StepsPerRound 3200, steps 0 to 3200 and RowFramesCountOriginal 24 give Is360
        /// true and 24; steps 0 to 1600 give 23.
        /// </summary>
        public int RowFramesCount => Is360 ? RowFramesCountOriginal : RowFramesCountOriginal - 1;
        public int RowFramesCountOriginal { get; set; }
        public int RowsCount { get; set; }
    }
}
