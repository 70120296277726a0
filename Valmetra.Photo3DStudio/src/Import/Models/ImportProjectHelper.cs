using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using Valmetra.Photo3DStudio.Services;

namespace Valmetra.Photo3DStudio.Import.Models;

public static class ImportProjectHelper
{
    /// <summary>
    /// Places each file at the row and column the parser gave it; a series that the parser could not
    /// lay out as a grid throws with the parser's status.
    /// </summary>
    public static IFileInfo[,] BuildMatrix(IEnumerable<FileNameParsingInfo> fileNamesParsingResults)
    {
        var infos = fileNamesParsingResults.ToArray();
        var failed = infos.FirstOrDefault(i => i.Status != FileNamesParsingStatus.Success);
        if (failed != null)
        {
            throw new InvalidOperationException($"The files of {failed.Directory?.FullName} can't be imported: {failed.Status}");
        }

        var matrix = new IFileInfo[infos.Max(i => i.Row) + 1, infos.Max(i => i.Column) + 1];
        foreach (var info in infos)
        {
            matrix[info.Row, info.Column] = info.File;
        }

        return matrix;
    }
}
