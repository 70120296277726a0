using System;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    internal class ProjectTitleGeneratorService : IProjectTitleGeneratorService
    {
        private readonly ILanguageServiceExtended _languageService;

        public ProjectTitleGeneratorService(ILanguageServiceExtended languageService)
        {
            _languageService = languageService;
        }

        /// <summary>
        /// Photo sets and videos have a title format. The title uses the project Id in the current
        /// catalog's language, e.g. "Photo Set 7" for Id 7.
        /// </summary>
        public string GetGeneratedProjectTitle(Core.ProjectManagement.Models.Project project)
        {
            if (project.ProjectContent is Video)
            {
                return _languageService.CurrentCatalog.GetString("Video {0}", project.Id);
            }

            if (project.ProjectContent is not PhotoSet photoSet)
            {
                throw new NotImplementedException();
            }

            return _languageService.CurrentCatalog.GetString("Photo Set {0}", project.Id);
        }
    }
}
