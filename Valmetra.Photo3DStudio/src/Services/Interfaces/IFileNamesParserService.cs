/*
 * Contract for reading file names: collects names from paths, builds file name masks from one file
 * name and format patterns, and parses masks.
 */
using System.Collections.Generic;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IFileNamesParserService
    {
        FileNamesParsingResult GetNamesArray(string[] filePaths);

        IEnumerable<string> GenerateMasksFromSingleFileName(string filePath, string fileNameFormatPatterns);

        FileNameParsingInfo[] ParseFiles(string[] fileNameMasks);
    }
}
