using System;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility.Extensions;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    /// <summary>
    /// Values exposed to the image name template of a project's export. Property names are the
    /// names used inside the template; each is read when the template is rendered.
    /// </summary>
    public class ExportImageNameTemplateModel
    {
        private readonly IApplicationConfigurationProviderService _configurationProvider;
        private readonly Project _project;

        public ExportImageNameTemplateModel(IApplicationConfigurationProviderService configurationProvider, Project project)
        {
            _configurationProvider = configurationProvider;
            _project = project;
        }

        public int ImageNumber => _configurationProvider.Configuration.Application.ImageNumber;

        /// <summary>
        /// The image number when the project has no product code.
        /// </summary>
        public string ProductCode => _project?.ProductCode.NullOrWhitespaceAsNull() ?? ImageNumber.ToString();

        public DateTime DateTimeNow => DateTime.Now;

        public DateTime DateTimeUtcNow => DateTime.UtcNow;
    }
}
