using System;
using System.ComponentModel;
using System.Windows;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    /// <summary>
    /// Edit view for an image-atlas export profile. Format, quality and layout map straight to
    /// ExportProfile, while output resolution goes through ResolutionPicker and is copied back into
    /// the profile.
    /// </summary>
    internal class ImageAtlasExportProfileViewModel : LocalizedViewModelBase
    {
        private readonly IProjectManager _projectManager;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ImageAtlasExportProfileViewModel(ImageAtlasExportProfile exportProfile,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService,
            ILanguageService languageService,
            IProjectManager projectManager) : base(languageService)
        {
            ExportProfile = exportProfile;
            this._projectManager = projectManager;

            // The export runs for whichever project is active when the command fires, not the one
            // active at construction.
            Export = new TaskCommand(async () =>
            {
                // Copies the picker into the profile right before exporting. The change handler
                // copies only on ResolutionX/ResolutionY changes, so other picker values such as
                // IsCustomResolution would otherwise not reach the export.
                RefreshExportResolution();
                // The cast gives null when there is no active project or it is not a Project, and
                // that null is passed on as is.
                var project = _projectManager.ActiveProject as Project;

                await exportBackgroundProcessRunnerService.RunExport(project, exportProfile);
            });

            // Builds ResolutionPicker before the view is used. RefreshExportResolution and the
            // Export command read it without a null check.
            OnDefaultSettingsUpdateRequired();
        }

        /// <summary>
        /// Register the ExportProfile property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ExportProfileProperty = RegisterProperty<ImageAtlasExportProfile>(nameof(ExportProfile), null);

        /// <summary>
        ///     Property for model to be exported.
        /// </summary>
        [Model(SupportIEditableObject = true)] // Needed for the horizontal display of profile, that is where the Apply/Reload in the ToolWindowFooter are applicable
        public ImageAtlasExportProfile ExportProfile
        {
            get { return GetValue<ImageAtlasExportProfile>(ExportProfileProperty); }
            set { SetValue(ExportProfileProperty, value); }
        }

        public string LocalizedImageFormatToolTip => LanguageService.GetString(
            "We recommend to use WebP format instead of JPEG or PNG as it provides superior compression rate and resulting image quality.\nWhen using WebP format, setting quality to \"100\" will result in lossless compression (same result as if using PNG but smaller).");

        /// <summary>
        ///     Command to export using this profile.
        /// </summary>
        public TaskCommand Export { get; }

        /// <summary>
        /// Register the ResolutionPicker property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ResolutionPickerProperty = RegisterProperty<ExportResolutionPicker>(nameof(ResolutionPicker), null);

        public ExportResolutionPicker ResolutionPicker
        {
            get { return GetValue<ExportResolutionPicker>(ResolutionPickerProperty); }
            private set { SetValue(ResolutionPickerProperty, value); }
        }

        /// <summary>
        /// Register the ImageFormat property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ImageFormatProperty = RegisterProperty<ImageExportFormat>(nameof(ImageFormat), null);

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("ExportProfile", nameof(ImageAtlasExportProfile.ImageFormat))]
        public ImageExportFormat ImageFormat
        {
            get { return GetValue<ImageExportFormat>(ImageFormatProperty); }
            set { SetValue(ImageFormatProperty, value); }
        }

        /// <summary>
        /// Register the CompressionQuality property so it is known in the class.
        /// </summary>
        public static readonly PropertyData CompressionQualityProperty = RegisterProperty<int>(nameof(CompressionQuality), null);

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("ExportProfile", nameof(ImageAtlasExportProfile.CompressionQuality))]
        public int CompressionQuality
        {
            get { return GetValue<int>(CompressionQualityProperty); }
            set { SetValue(CompressionQualityProperty, value); }
        }

        /// <summary>
        /// Register the Layout property so it is known in the class.
        /// </summary>
        public static readonly PropertyData LayoutProperty = RegisterProperty<AtlasLayout>(nameof(Layout), null);

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("ExportProfile", nameof(ImageAtlasExportProfile.Layout))]
        public AtlasLayout Layout
        {
            get { return GetValue<AtlasLayout>(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // CompressionQualityPickerVisibility is computed from ImageFormat and has no backing
            // property, so a change notification is raised here by hand. Without it, the bound
            // picker would keep its old visibility.
            if (e.PropertyName.Equals(nameof(ImageFormat)))
            {
                RaisePropertyChanged(nameof(CompressionQualityPickerVisibility));
            }
        }

        /// <summary>
        /// Quality is offered for every format except PNG.
        /// </summary>
        public Visibility CompressionQualityPickerVisibility => VisibilityHelper.GetVisibility(
            ImageFormat != ImageExportFormat.Png);

        /// <summary>
        /// Recreates the picker from the active photo set's processed image size, starting from the
        /// resolution and custom flag already stored in the profile. Each call creates a new picker
        /// and subscribes to it.
        /// </summary>
        public void OnDefaultSettingsUpdateRequired()
        {
            var processedImageSize = ((_projectManager.ActiveProject as Project)?.ProjectContent as PhotoSet).GetProcessedImageSize();

            ResolutionPicker = new ExportResolutionPicker(
                processedImageSize.Width,
                processedImageSize.Height,
                ExportProfile.ResolutionX,
                ExportProfile.ResolutionY,
                ExportProfile.IsCustomResolution);

            // Picker edits are written into the profile as they happen, not only on export.
            ResolutionPicker.PropertyChanged += SelectedResolutionOnPropertyChanged;
        }

        private void SelectedResolutionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only resolution changes are copied here. IsCustomResolution reaches the profile with
            // them or at export time.
            if (e.PropertyName != nameof(ExportResolutionPicker.ResolutionX) &&
                e.PropertyName != nameof(ExportResolutionPicker.ResolutionY))
            {
                return;
            }

            RefreshExportResolution();
        }

        private void RefreshExportResolution()
        {
            ExportProfile.ResolutionX = ResolutionPicker.ResolutionX;
            ExportProfile.ResolutionY = ResolutionPicker.ResolutionY;
            ExportProfile.IsCustomResolution = ResolutionPicker.IsCustomResolution;
        }
    }
}
