/*
 * Mutable set of integer counters and positions: frames taken with and without rotation,
 * last-frame and current turntable positions, row index and crane angle.
 */
namespace Valmetra.Photo3DStudio.Core.Models
{
    public class PhotoShootingBackgroundProcessData
    {
        public int FramesTakenCount { get; set; }
        public int NoRotationFramesTakenCount { get; set; }
        public int LastFrameTurntablePosition { get; set; }
        public int CurrentTurntablePosition { get; set; }
        public int RowIndex { get; set; }
        public int CranePositionDegrees { get; set; }
    }
}
