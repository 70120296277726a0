using System.IO.Abstractions;

namespace Valmetra.Photo3DStudio.Services
{
    /// <summary>
    /// One file found for an import, with the name format it matched and its place in the grid of
    /// its series.
    /// </summary>
    public class FileNameParsingInfo
    {
        public FileNameParsingInfo(IFileInfo file, int templateIndex, int typeDescriptionIndex, string baseFilename, double numericReferenceBaseFilename)
        {
            File = file;
            TemplateIndex = templateIndex;
            TypeDescriptionIndex = typeDescriptionIndex;
            BaseFilename = baseFilename;
            NumericReferenceBaseFilename = numericReferenceBaseFilename;
        }

        public IFileInfo File { get; }

        public IDirectoryInfo? Directory => File.Directory;

        /// <summary>
        /// Index of the file name format pattern the name matched, -1 for none.
        /// </summary>
        public int TemplateIndex { get; }

        /// <summary>
        /// Index of the file's extension among the import formats, -1 for an unknown one.
        /// </summary>
        public int TypeDescriptionIndex { get; }

        /// <summary>
        /// The name without its frame numbers and extension.
        /// </summary>
        public string BaseFilename { get; }

        /// <summary>
        /// The base name read as a number, NaN when it is none.
        /// </summary>
        public double NumericReferenceBaseFilename { get; }

        public FileNamesParsingStatus Status { get; internal set; }

        public int Row { get; internal set; }

        public int Column { get; internal set; }
    }
}
