namespace Valmetra.Photo3DStudio.TurntableControl.RD300.BitField
{
    /// <summary>
    /// Marks a struct whose properties are packed into one register word; BitFieldCache scans this
    /// interface's assembly for such types.
    /// </summary>
    internal interface IBitField
    {
    }
}
