/*
 * Creates the model for export image name templates, from either a project or an export profile.
 */
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Export.Profiles.ViewModels;

namespace Valmetra.Photo3DStudio.Services.Export.Interfaces
{
    public interface IExportImageNameTemplateModelFactory
    {
        ExportImageNameTemplateModel Create(Project project);

        ExportImageNameTemplateModel Create(ExportProfileBase exportProfile);
    }
}
