// ReSharper disable once CheckNamespace

namespace Valmetra.Photo3DStudio.Core.Models;

/// <summary>
/// Snapshot recorded each time the shutter fires; values are copied, not live.
/// </summary>
public record ReleaseShutterDebugData(
    int RowIndex,
    int FramesTakenCount,
    int TurntablePosition,
    // Crane position is in degrees
    int CranePositionDegrees
);
