using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using System;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    /// <summary>
    /// Edit view for a cloud photo-set export profile. Only ImageFormat is mapped onto the model,
    /// and Export runs the profile for the active project.
    /// </summary>
    internal class PhotoSetToCloudExportProfileViewModel : ViewModelBase
    {
        public PhotoSetToCloudExportProfileViewModel(
            PhotoSetToCloudExportProfile exportProfile,
            IProjectManager projectManager,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService,
            IMessageService messageService,
            ILanguageService languageService,
            IRibbonBackstageControlService ribbonBackstageControlService)
        {
            ExportProfile = exportProfile;

            // The project is looked up each time the command runs. If the active project is not a
            // Project, null is passed to the runner.
            Export = new TaskCommand(async () =>
            {
                var project = projectManager.ActiveProject as Project;

                await exportBackgroundProcessRunnerService.RunExport(project, exportProfile);
            });
        }

        /// <summary>
        ///     Property for model to be exported.
        /// </summary>
        [Model(SupportIEditableObject = true)] // Needed for the horizontal display of profile, that is where the Apply/Reload in the ToolWindowFooter are applicable
        public PhotoSetToCloudExportProfile ExportProfile
        {
            get { return GetValue<PhotoSetToCloudExportProfile>(ExportProfileProperty); }
            set { SetValue(ExportProfileProperty, value); }
        }

        /// <summary>
        ///     Command to export using this profile.
        /// </summary>
        public TaskCommand Export { get; }

        /// <summary>
        /// Register the ExportProfile property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ExportProfileProperty
            = RegisterProperty<PhotoSetToCloudExportProfile>(nameof(ExportProfile), null);

        /// <summary>
        /// Register the ImageFormat property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ImageFormatProperty
            = RegisterProperty<ImageExportFormat>(nameof(ImageFormat), null);

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("ExportProfile", nameof(PhotoSetToCloudExportProfile.ImageFormat))]
        public ImageExportFormat ImageFormat
        {
            // Through ViewModelToModel this value is read from and written to
            // ExportProfile.ImageFormat.
            get { return GetValue<ImageExportFormat>(ImageFormatProperty); }
            set { SetValue(ImageFormatProperty, value); }
        }
    }
}
