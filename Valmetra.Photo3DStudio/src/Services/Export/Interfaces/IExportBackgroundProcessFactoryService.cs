/*
 * Starts an export of a project with an export profile as a background process and returns that
 * process.
 */
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Services.Export.Interfaces
{
    public interface IExportBackgroundProcessFactoryService
    {
        BackgroundProcessBase StartNew(Project project, ExportProfileBase exportProfile);
    }
}
