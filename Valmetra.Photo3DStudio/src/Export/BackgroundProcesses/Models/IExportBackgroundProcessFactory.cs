/*
 * Creates and starts the background process that exports a photo set with an export profile.
 */
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    public interface IExportBackgroundProcessFactory
    {
        BackgroundProcessBase StartNew(PhotoSet photoSet, ExportProfileBase profile);
    }
}
