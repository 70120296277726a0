/*
 * Runs an export of a project with the given profile, returning a task to await.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;

namespace Valmetra.Photo3DStudio.Services.Export.Interfaces
{
    public interface IExportBackgroundProcessRunnerService
    {
        Task RunExport(Project project, ExportProfileBase exportProfile);
    }
}
