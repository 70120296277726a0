/*
 * Project validator for the project manager. Loading may start only when the project's config file
 * exists, and validation before loading always passes. A loaded project is checked for null, for
 * being the application's Project type, and for a location that parses as a Guid.
 */
using System;
using System.Threading.Tasks;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Catel.Data;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    public class ProjectValidatorService : IProjectValidator
    {
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;

        public ProjectValidatorService(IProjectsLocationProviderService projectsLocationProviderService)
        {
            _projectsLocationProviderService = projectsLocationProviderService;
        }

        /// <summary>
        /// Both flags are true, so the location and the project are validated again on every
        /// refresh.
        /// </summary>
        public bool ValidateLocationOnRefresh => true;

        public bool ValidateProjectOnRefresh => true;

        public Task<bool> CanStartLoadingProjectAsync(string location)
        {
            var projectConfigFile = _projectsLocationProviderService.GetProjectConfigFile(location);

            // The file existence check runs synchronously; the task is already completed when it
            // is returned.
            return Task.FromResult(projectConfigFile.Exists);
        }

        public Task<IValidationContext> ValidateProjectBeforeLoadingAsync(string location)
        {
            var validationContext = new ValidationContext();

            // Always returns an empty context, so validation before loading never reports an
            // error.
            return Task.FromResult((IValidationContext)validationContext);
        }

        public Task<IValidationContext> ValidateProjectAsync(IProject project)
        {
            var validationContext = new ValidationContext();

            if (project is null)
            {
                validationContext.Add(BusinessRuleValidationResult.CreateError("Project is null"));

                // Returns early because the type and location checks below would dereference a
                // null project.
                return Task.FromResult((IValidationContext)validationContext);
            }

            // Any IProject that is not this application's Project is rejected with a business rule
            // error.
            if (project is not Project)
            {
                validationContext.Add(BusinessRuleValidationResult.CreateError($"Wrong type of project: {project.GetType()}"));

                return Task.FromResult((IValidationContext)validationContext);
            }

            // The location is used as the project's folder name under the projects directory. A
            // non-Guid location adds a field error on Location, and the context is still returned.
            if (!Guid.TryParse(project.Location, out _))
            {
                validationContext.Add(FieldValidationResult.CreateError(nameof(IProject.Location), "Location is not Guid"));
            }

            return Task.FromResult((IValidationContext)validationContext);
        }
    }
}
