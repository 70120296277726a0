/*
 * Each export profile's runtime type is mapped to a generic factory that pairs the profile type
 * with its background process type. All of these factories share the injected type factory.
 * StartNew checks that the project content is a photo set. It then picks the factory by the
 * profile's exact runtime type and returns the background process that factory starts.
 */
namespace Valmetra.Photo3DStudio.Services.Export
{
    using System;
    using System.Collections.Generic;
    using Catel.IoC;
    using Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models;
    using Valmetra.Photo3DStudio.Export.Profiles.Models;
    using Interfaces;
    using Valmetra.Photo3DStudio.Core.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

    internal class ExportBackgroundProcessFactoryService : IExportBackgroundProcessFactoryService
    {
        /// <summary>
        /// Keyed by the exact runtime type, so a profile type missing from this table makes the
        /// indexer in StartNew throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Type, IExportBackgroundProcessFactory> _factories;

        public ExportBackgroundProcessFactoryService(ITypeFactory typeFactory)
        {
            // Six profile types are registered, each paired with the background process type that
            // exports it.
            _factories = new Dictionary<Type, IExportBackgroundProcessFactory>
            {
                { typeof(OriginalImagesExportProfile), new ExportBackgroundProcessFactory<OriginalImagesExportProfile, ExportOriginalImagesBackgroundProcess>(typeFactory) },
                { typeof(ProcessedImagesExportProfile), new ExportBackgroundProcessFactory<ProcessedImagesExportProfile, ExportProcessedImagesBackgroundProcess>(typeFactory) },
                {
                    typeof(HtmlPlayerExportProfile),
                    new ExportBackgroundProcessFactory<HtmlPlayerExportProfile, ExportHtmlPlayerBackgroundProcess>(typeFactory)
                },
                { typeof(PhotoSetToVideoExportProfile), new ExportBackgroundProcessFactory<PhotoSetToVideoExportProfile, ExportPhotoSetToVideoBackgroundProcess>(typeFactory) },
                { typeof(PhotoSetToCloudExportProfile), new ExportBackgroundProcessFactory<PhotoSetToCloudExportProfile, ExportPhotoSetToCloudBackgroundProcess>(typeFactory) },
                { typeof(ImageAtlasExportProfile), new ExportBackgroundProcessFactory<ImageAtlasExportProfile, ExportImageAtlasBackgroundProcess>(typeFactory) }
            };
        }

        public BackgroundProcessBase StartNew(Project project, ExportProfileBase exportProfile)
        {
            // Null content also fails this test, so anything but a photo set throws before any
            // factory lookup happens.
            if (!(project.ProjectContent is PhotoSet))
            {
                throw new NotImplementedException("Video not implemented");
            }

            // Uses GetType() rather than the type hierarchy, so a subclass of a registered profile
            // does not match its base entry; the cast cannot yield null because the check above
            // passed.
            return _factories[exportProfile.GetType()].StartNew(project.ProjectContent as PhotoSet, exportProfile);
        }
    }
}
