namespace Valmetra.Photo3DStudio.Utility
{
    /// <summary>
    /// Gives the subdirectory name to try at the given attempt, starting at 0.
    /// </summary>
    public delegate string SubdirectoryRenameStrategy(int attemptNumber);
}
