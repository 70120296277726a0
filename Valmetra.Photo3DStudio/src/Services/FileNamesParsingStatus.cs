/*
 * Outcome of laying out an import's file names as a grid.
 */
namespace Valmetra.Photo3DStudio.Services
{
    public enum FileNamesParsingStatus
    {
        Success,
        FilenamesNumbersCountDiffers,
        RowsLengthDiffers,
    }
}
