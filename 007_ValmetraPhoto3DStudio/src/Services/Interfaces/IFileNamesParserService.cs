namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IFileNamesParserService
    {
        FileNamesParsingResult GetNamesArray(string[] filePaths);
    }
}
