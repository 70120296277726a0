/*
 * Holds a grid of file paths, its dimensions and a status; the status-only constructor, used for
 * failures, leaves GroupedFiles null and Rows and Cols at zero.
 */
namespace Valmetra.Photo3DStudio.Services
{
    public class FileNamesParsingResult
    {
        public readonly string[,]? GroupedFiles;
        public readonly int Rows;
        public readonly int Cols;
        public readonly FileNamesParsingStatus Status;

        public FileNamesParsingResult(FileNamesParsingStatus status)
        {
            Status = status;
        }

        public FileNamesParsingResult(string[,] groupedFiles, FileNamesParsingStatus status)
        {
            GroupedFiles = groupedFiles;
            Rows = groupedFiles.GetUpperBound(0) + 1;
            Cols = groupedFiles.GetUpperBound(1) + 1;
            Status = status;
        }
    }
}
