using System.IO.Abstractions;
using System.Linq;
using Valmetra.Photo3DStudio.Services;

namespace Valmetra.Photo3DStudio.Import.Models;

/// <summary>
/// What an import makes projects of: the grid of the picked series, and the other files found,
/// one group per folder.
/// </summary>
public class ProjectInfo(IFileInfo[,] matrix, IGrouping<string, FileNameParsingInfo>[] multiRowPhotoSets)
{
    public IFileInfo[,] Matrix { get; } = matrix;

    public IGrouping<string, FileNameParsingInfo>[] MultiRowPhotoSets { get; } = multiRowPhotoSets;
}
