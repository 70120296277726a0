/*
 * Backs a settings panel for exporting processed images, exposing an export profile's frame-name
 * template, image format, compression quality, subdirectory option and resolution for binding.
 * Catel's model mapping copies the mapped properties to and from the profile. Resolution instead
 * flows through a separate picker, whose X and Y changes are copied into the profile. The Export
 * command copies the picker values once more, then hands the active project and profile to the
 * background export runner. A half-second timer started in InitializeAsync renders a preview frame
 * name from a fixed sample image until CloseAsync stops it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Catel.Data;
using Catel.Logging;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Core.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Stateless;
using Size = OpenCvSharp.Size;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    internal class ProcessedImagesExportProfileViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Fixed sample image used only to render the preview name, built once in the static
        /// constructor and shared by all instances.
        /// </summary>
        private static readonly ExportFrameNameTemplateModel TemplateExample;
        private readonly IProjectManager _projectManager;
        private DispatcherTimer _timer;
        private string _selectedFrameNameTemplate;

        static ProcessedImagesExportProfileViewModel()
        {
            // Sample values give the preview realistic content: ordering id 42, source name
            // IMG_0042 and a placeholder product code that shows where the real code will appear.
            TemplateExample = new ExportFrameNameTemplateModel(new PhotoSetImage
            {
                OrderingId = 42,
                SourceName = "IMG_0042",
                PhotoSet = new PhotoSet
                {
                    Project = new Project
                    {
                        ProductCode = "PRODUCT_CODE_WILL_BE_HERE"
                    }
                }
            }, 0, 422, 429);
        }

        public ProcessedImagesExportProfileViewModel(
            ProcessedImagesExportProfile exportProfile,
            IProjectManager projectManager,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService,
            IMessageService messageService,
            ILanguageService languageService,
            IRibbonBackstageControlService ribbonBackstageControlService,
            IApplicationConfigurationProviderService applicationConfigurationProvider) : base(languageService)
        {
            ExportProfile = exportProfile;
            _projectManager = projectManager;
            // The picker values are pushed into the profile before running, so the export uses the
            // picker's current state even if no change event reached the profile.
            Export = new TaskCommand(async () =>
            {
                RefreshExportResolution();
                var project = _projectManager.ActiveProject as Project;
                await exportBackgroundProcessRunnerService.RunExport(project, exportProfile);
            });

            // Maps a localized display label to DotLiquid template text; the labels are resolved
            // once here, so the keys reflect the language active at construction.
            FrameNameTemplates = new Dictionary<string, string>
            {
                { LanguageService.GetString("Frame number X_Y"), "{{ FrameNumberX }}_{{ FrameNumberY }}" },
                { LanguageService.GetString("Frame number X_Y with leading zeroes"), "{{ FrameNumberX | format: '000' }}_{{ FrameNumberY | format: '000' }}" },
                { LanguageService.GetString("Frame number X_Y with product code"), "{{ ProductCode }}_{{ FrameNumberX }}_{{ FrameNumberY }}" },
                { LanguageService.GetString("Product code with single frame number"), "{{ ProductCode }}_{{ SingleFrameNumber }}" },
            };
            // The selection starts from the current template text rather than a label, matching
            // what the SelectedFrameNameTemplate getter returns.
            _selectedFrameNameTemplate = FrameNameTemplate;

            // Must run after ExportProfile is assigned, because the picker is seeded from the
            // profile's saved resolution.
            OnDefaultSettingsUpdateRequired();
        }

        /// <summary>
        /// With IEditableObject support, Catel brackets edits of the profile so that canceling the
        /// view model can roll them back.
        /// </summary>
        [Model(SupportIEditableObject = true)]
        public ProcessedImagesExportProfile ExportProfile
        {
            get { return GetValue<ProcessedImagesExportProfile>(ExportProfileProperty); }
            set { SetValue(ExportProfileProperty, value); }
        }

        public static readonly PropertyData ExportProfileProperty = RegisterProperty(nameof(ExportProfile), typeof(ProcessedImagesExportProfile));

        /// <summary>
        /// Unlike the other mapped properties, this attribute names no model.
        /// </summary>
        [ViewModelToModel]
        public string FrameNameTemplate
        {
            get { return GetValue<string>(FrameNameTemplateProperty); }
            set { SetValue(FrameNameTemplateProperty, value); }
        }

        public static readonly PropertyData FrameNameTemplateProperty = RegisterProperty(nameof(FrameNameTemplate), typeof(string));

        public Dictionary<string, string> FrameNameTemplates
        {
            get { return GetValue<Dictionary<string, string>>(FrameNameTemplatesProperty); }
            set { SetValue(FrameNameTemplatesProperty, value); }
        }

        public static readonly PropertyData FrameNameTemplatesProperty = RegisterProperty(nameof(FrameNameTemplates), typeof(Dictionary<string, string>));

        /// <summary>
        /// Accepts either a preset label or raw template text; the getter always returns template
        /// text.
        /// </summary>
        public string SelectedFrameNameTemplate
        {
            set
            {
                if (value == _selectedFrameNameTemplate)
                {
                    return;
                }
                // Worked example: choosing "Frame number X_Y" stores "{{ FrameNumberX }}_{{
                // FrameNumberY }}", while typing "{{ SourceName }}" matches no key and is stored
                // unchanged.
                var newFrameNameTemplate = FrameNameTemplates.ContainsKey(value)
                    ? FrameNameTemplates[value]
                    : value;
                _selectedFrameNameTemplate = newFrameNameTemplate;
                // Writing FrameNameTemplate rather than the profile directly lets the mapping
                // carry the new template into ExportProfile.
                FrameNameTemplate = newFrameNameTemplate;
                RaisePropertyChanged(nameof(SelectedFrameNameTemplate));
            }
            get
            {
                return _selectedFrameNameTemplate;
            }
        }

        public string LocalizedFrameNameTemplateTooltip
        {
            get
            {
                // The whole concatenated text is a single lookup key, so any edit to it needs a
                // matching translation entry.
                return LanguageService.GetString("Template should follow DotLiquid syntax. Available objects are:\n" +
                                                 " - FrameNumberX: number of frame inside image row;\n" +
                                                 " - FrameNumberY: number of frame inside image column;\n" +
                                                 " - SourceName: filename received from camera or original filename of imported image;\n" +
                                                 " - ProductCode: product code that was entered before photo shooting;\n" +
                                                 " - DateTimeNow: current local date and time;\n" +
                                                 " - DateTimeUtcNow: current UTC date and time;\n" +
                                                 " - SingleFrameNumber: number of frame, increased automatically.\n" +
                                                 "\nExample of resulting frame name is provided below.");
            }
        }

        public string LocalizedImageFormatToolTip
        {
            get
            {
                return LanguageService.GetString("We recommend to use WebP format instead of JPEG or PNG as it provides superior compression rate and resulting image quality.\n" +
                                                 "When using WebP format, setting quality to \"100\" will result in lossless compression (same result as if using PNG but smaller).");
            }
        }

        public TaskCommand Export { get; }
        public string FrameNameExample
        {
            get { return GetValue<string>(FrameNameExampleProperty); }
            set { SetValue(FrameNameExampleProperty, value); }
        }

        public static readonly PropertyData FrameNameExampleProperty = RegisterProperty(nameof(FrameNameExample), typeof(string));

        public ExportResolutionPicker ResolutionPicker
        {
            get { return GetValue<ExportResolutionPicker>(ResolutionPickerProperty); }
            private set { SetValue(ResolutionPickerProperty, value); }
        }

        public static readonly PropertyData ResolutionPickerProperty = RegisterProperty(nameof(ResolutionPicker), typeof(ExportResolutionPicker));

        [ViewModelToModel("ExportProfile")]
        public ImageExportFormat ImageFormat
        {
            get { return GetValue<ImageExportFormat>(ImageFormatProperty); }
            set { SetValue(ImageFormatProperty, value); }
        }

        public static readonly PropertyData ImageFormatProperty = RegisterProperty(nameof(ImageFormat), typeof(ImageExportFormat));

        /// <summary>
        /// Computed on each read with no backing store, so change notification comes from
        /// OnPropertyChanged when ImageFormat changes.
        /// </summary>
        public Visibility CompressionQualityPickerVisibility
        {
            get
            {
                // The quality picker is shown for every format except PNG.
                return (ImageFormat != ImageExportFormat.Png).GetVisibility();
            }
        }

        /// <summary>
        /// Each call replaces the picker with a new one sized to the project's processed images and
        /// subscribes to it, keeping the profile's saved resolution and custom flag as the starting
        /// selection.
        /// </summary>
        public void OnDefaultSettingsUpdateRequired()
        {
            // Reads the active project's content as a photo set to learn the processed image
            // dimensions.
            var photoSet = (_projectManager.ActiveProject as Project)?.ProjectContent as PhotoSet;
            Size size = photoSet.GetProcessedImageSize();
            ResolutionPicker = new ExportResolutionPicker(size.Width, size.Height, ExportProfile.ResolutionX, ExportProfile.ResolutionY, ExportProfile.IsCustomResolution);
            ResolutionPicker.PropertyChanged += SelectedResolutionOnPropertyChanged;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);

            // The preview is re-rendered on every tick rather than on template edits, so any
            // change appears within half a second.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            _timer.Tick += (sender, args) =>
            {
                try
                {
                    // The profile renders its current template against the sample image, and the
                    // fixed extension is appended for display.
                    FrameNameExample = ExportProfile.GetFrameName(TemplateExample) + ".webp";
                }
                catch (Exception)
                {
                    FrameNameExample = "INCORRECT_TEMPLATE";
                }
            };
            _timer.Start();
        }

        protected override async Task CloseAsync()
        {
            // Stops the preview timer before the base close runs, so ticks no longer update the
            // view model afterwards.
            _timer.Stop();
            await base.CloseAsync().ConfigureAwait(false);
        }

        private void SelectedResolutionOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only width or height changes trigger a copy; a change to the custom flag alone is
            // carried over the next time X or Y changes, or when Export runs.
            if (e.PropertyName != nameof(ResolutionPicker.ResolutionX) && e.PropertyName != nameof(ResolutionPicker.ResolutionY))
            {
                return;
            }

            RefreshExportResolution();
        }

        /// <summary>
        /// Copies width, height and the custom flag together, so the profile never holds a
        /// resolution from one picker state and a flag from another.
        /// </summary>
        private void RefreshExportResolution()
        {
            ExportProfile.ResolutionX = ResolutionPicker.ResolutionX;
            ExportProfile.ResolutionY = ResolutionPicker.ResolutionY;
            ExportProfile.IsCustomResolution = ResolutionPicker.IsCustomResolution;
        }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // ImageFormat is the only input to CompressionQualityPickerVisibility, so its change
            // is forwarded as a change of that property.
            if (e.PropertyName.Equals(nameof(ImageFormat)))
            {
                RaisePropertyChanged(nameof(CompressionQualityPickerVisibility));
            }
        }

        /// <summary>
        /// Mapped to the profile's quality setting; per the tooltip, 100 with WebP means lossless
        /// output.
        /// </summary>
        [ViewModelToModel("ExportProfile")]
        public int CompressionQuality
        {
            get
            {
                return GetValue<int>(CompressionQualityProperty);
            }
            set
            {
                SetValue(CompressionQualityProperty, value);
            }
        }

        public static readonly PropertyData CompressionQualityProperty = RegisterProperty(nameof(CompressionQuality), typeof(int));

        /// <summary>
        /// Mapped straight to the profile's subdirectory setting with no extra handling.
        /// </summary>
        [ViewModelToModel("ExportProfile")]
        public SubdirectoryCreationOption ShouldCreateSubdirectory
        {
            get
            {
                return GetValue<SubdirectoryCreationOption>(ShouldCreateSubdirectoryProperty);
            }
            set
            {
                SetValue(ShouldCreateSubdirectoryProperty, value);
            }
        }

        public static readonly PropertyData ShouldCreateSubdirectoryProperty = RegisterProperty(nameof(ShouldCreateSubdirectory), typeof(SubdirectoryCreationOption));
    }
}
