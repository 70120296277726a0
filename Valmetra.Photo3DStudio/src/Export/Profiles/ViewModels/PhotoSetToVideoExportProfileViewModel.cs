/*
 * A Catel view model that edits a photo-set-to-video export profile and starts its export.
 * ExportProfile is the model, and Quality, Format and FramesPerSecond are mapped onto it through
 * ViewModelToModel. QualityFormatted and IsQualityEnabled are computed from those values and
 * re-announced whenever the values change. OnDefaultSettingsUpdateRequired builds a resolution
 * picker from the active project's processed image size and the profile's stored resolution, and
 * the picker's change events write the chosen resolution back into the profile. The Export command
 * passes the active project and the profile to the background export runner.
 */
using System.Threading.Tasks;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Catel.Data;
    using STask = System.Threading.Tasks.Task;

    internal class PhotoSetToVideoExportProfileViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept so that both the export and the resolution defaults read whichever project is
        /// active when they run, not the one active at construction.
        /// </summary>
        private readonly IProjectManager _projectManager;

        public PhotoSetToVideoExportProfileViewModel(PhotoSetToVideoExportProfile exportProfile, IProjectManager projectManager,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService,
            IMessageService messageService,
            ILanguageService languageService,
            IRibbonBackstageControlService ribbonBackstageControlService
            )
        {
            // The profile must be set before OnDefaultSettingsUpdateRequired runs below, because
            // that method reads the profile's stored resolution.
            ExportProfile = exportProfile;
            _projectManager = projectManager;

            Export = new TaskCommand(async () =>
            {
                // The active project is read only when the command executes; the 'as' cast yields
                // null if it is not a Project.
                var project = _projectManager.ActiveProject as Project;
                await exportBackgroundProcessRunnerService.RunExport(project, exportProfile);
            });

            OnDefaultSettingsUpdateRequired();
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model(SupportIEditableObject = true)]
        public PhotoSetToVideoExportProfile ExportProfile
        {
            get { return GetValue<PhotoSetToVideoExportProfile>(ExportProfileProperty); }
            set { SetValue(ExportProfileProperty, value); }
        }

        /// <summary>
        /// Marked as a model with IEditableObject support, so Catel can begin and end edits on the
        /// profile along with the view model.
        /// </summary>
        public static readonly PropertyData ExportProfileProperty = RegisterProperty(nameof(ExportProfile), typeof(PhotoSetToVideoExportProfile));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public ExportResolutionPicker ResolutionPicker
        {
            get { return GetValue<ExportResolutionPicker>(ResolutionPickerProperty); }
            private set { SetValue(ResolutionPickerProperty, value); }
        }

        /// <summary>
        /// Register the ResolutionPicker property so it is known in the class.
        /// </summary>
        public static readonly PropertyData ResolutionPickerProperty = RegisterProperty(nameof(ResolutionPicker), typeof(ExportResolutionPicker));

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel]
        public double Quality
        {
            get { return GetValue<double>(QualityProperty); }
            set { SetValue(QualityProperty, value); }
        }

        /// <summary>
        /// Register the Quality property so it is known in the class.
        /// </summary>
        public static readonly PropertyData QualityProperty = RegisterProperty(nameof(Quality), typeof(double));

        public string QualityFormatted
        {
            get
            {
                // The cast to int truncates toward zero: a Quality of 0.857 becomes 85.7, which
                // becomes 85 and is shown as "85".
                var flooredQuality = (int) (Quality * 100);
                return $"{flooredQuality:D}";
            }
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel]
        public ExportVideoFormat Format
        {
            get { return GetValue<ExportVideoFormat>(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Quality can be edited for every format except GIF_GIF.
        /// </summary>
        public bool IsQualityEnabled => Format != ExportVideoFormat.GIF_GIF;

        /// <summary>
        /// Register the Format property so it is known in the class.
        /// </summary>
        public static readonly PropertyData FormatProperty = RegisterProperty(nameof(Format), typeof(ExportVideoFormat));
        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel("ExportProfile")]
        public int FramesPerSecond
        {
            get { return GetValue<int>(FramesPerSecondProperty); }
            set { SetValue(FramesPerSecondProperty, value); }
        }

        /// <summary>
        /// Register the FramesPerSecond property so it is known in the class.
        /// </summary>
        public static readonly PropertyData FramesPerSecondProperty = RegisterProperty(nameof(FramesPerSecond), typeof(int));

        /// <summary>
        /// QualityFormatted and IsQualityEnabled have no backing property of their own, so their
        /// change notifications are raised here whenever Quality or Format changes.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName.Equals(nameof(Quality)))
            {
                RaisePropertyChanged(nameof(QualityFormatted));
            }

            if (e.PropertyName.Equals(nameof(Format)))
            {
                RaisePropertyChanged(nameof(IsQualityEnabled));
            }
        }

        /// <summary>
        /// Gets the Export command.
        /// </summary>
        public TaskCommand Export { get; }

        public void OnDefaultSettingsUpdateRequired()
        {
            // The processed image size comes from the active project's content, cast to PhotoSet.
            var processedImageSize = ((_projectManager.ActiveProject as Project)?.ProjectContent as PhotoSet).GetProcessedImageSize();
            // The picker is seeded with the image dimensions plus the profile's saved resolution
            // and custom flag, so it opens on the last choice.
            ResolutionPicker = new ExportResolutionPicker(processedImageSize.Width, processedImageSize.Height, ExportProfile.ResolutionX, ExportProfile.ResolutionY, ExportProfile.IsCustomResolution);
            // Each call creates a new picker and subscribes to it, replacing the one the view was
            // bound to.
            ResolutionPicker.PropertyChanged += SelectedResolutionOnPropertyChanged;
        }

        private void SelectedResolutionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to ResolutionX or ResolutionY are copied back; changes to any other
            // picker property are ignored.
            if (e.PropertyName != nameof(ExportResolutionPicker.ResolutionX) && e.PropertyName != nameof(ExportResolutionPicker.ResolutionY))
            {
                return;
            }

            // The picker's width, height and custom flag are copied into the profile together, so
            // the profile always holds the picker's full current choice.
            ExportProfile.ResolutionX = ResolutionPicker.ResolutionX;
            ExportProfile.ResolutionY = ResolutionPicker.ResolutionY;
            ExportProfile.IsCustomResolution = ResolutionPicker.IsCustomResolution;
            ExportProfile.ResolutionX = ResolutionPicker.ResolutionX;
            ExportProfile.ResolutionY = ResolutionPicker.ResolutionY;
        }
    }
}
