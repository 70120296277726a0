/*
 * Builds the image name template model for a project. The project is either passed in directly or
 * found from an export profile. The search covers all open projects and keeps the one whose
 * settings hold that profile. A profile may sit in the main export profile list or in the
 * quick-save or auto-save settings group.
 */
namespace Valmetra.Photo3DStudio.Services.Export
{
    using System.Linq;
    using Orc.ProjectManagement;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
    using Valmetra.Photo3DStudio.Export.Profiles.ViewModels;
    using Valmetra.Photo3DStudio.Services.Export.Interfaces;
    using Valmetra.Photo3DStudio.Services.Interfaces;

    internal class ExportImageNameTemplateModelFactory : IExportImageNameTemplateModelFactory
    {
        private readonly IProjectManager _projectManager;
        private readonly IApplicationConfigurationProviderService _configurationProvider;

        public ExportImageNameTemplateModelFactory(IProjectManager projectManager, IApplicationConfigurationProviderService configurationProvider)
        {
            _projectManager = projectManager;
            _configurationProvider = configurationProvider;
        }

        public ExportImageNameTemplateModel Create(Project project)
        {
            return new ExportImageNameTemplateModel(_configurationProvider, project);
        }

        public ExportImageNameTemplateModel Create(Valmetra.Photo3DStudio.Export.Profiles.Models.ExportProfileBase exportProfile)
        {
            // Single throws unless exactly one open project holds the profile; a project that
            // matches through more than one list still counts once.
            var project = _projectManager.Projects.Cast<Project>().Single(p =>
                p.Settings.ExportProfiles.Contains(exportProfile) ||
                p.Settings.GetSettingsGroup<QuickSaveSettingsGroup>().ExportProfiles.Contains(exportProfile) ||
                p.Settings.GetSettingsGroup<AutoSaveSettingsGroup>().ExportProfiles.Contains(exportProfile)
            );

            // Both overloads end here, so a model built from a profile is the same as one built
            // from its project.
            return Create(project);
        }
    }
}
