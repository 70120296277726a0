/*
 * Creates export profiles of a requested type, which must have a parameterless constructor.
 */
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Services.Export.Interfaces
{
    public interface IExportProfileFactoryService
    {
        TExportProfile CreateExportProfile<TExportProfile>()
            where TExportProfile : ExportProfileBase, new();
    }
}
