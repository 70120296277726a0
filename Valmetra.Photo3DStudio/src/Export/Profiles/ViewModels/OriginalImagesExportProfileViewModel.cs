/*
 * Backs the editor for an original-images export profile, with ExportProfile as the Catel model
 * and the ViewModelToModel properties mirroring its same-named properties. The user picks a
 * localized preset frame-name template or types a custom one. SelectedFrameNameTemplate turns a
 * preset's display name into its template text and pushes that into FrameNameTemplate, and so into
 * the profile. After initialization, a 500 ms dispatcher timer renders a preview file name from a
 * fixed sample frame, and closing stops that timer. The Export command passes the active project
 * and the edited profile to the background export runner.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    /// <summary>
    /// View model used to handle <see cref="OriginalImagesExportProfile"/> view.
    /// </summary>
    internal class OriginalImagesExportProfileViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Sample frame used only for the preview, with ordering id 42 and source name "IMG_0042".
        /// Being static and readonly, it is shared by every instance, so the preview changes only
        /// with the profile's template.
        /// </summary>
        private static readonly ExportFrameNameTemplateModel TemplateExample =
            new ExportFrameNameTemplateModel(new PhotoSetImage
            {
                OrderingId = 42,
                SourceName = "IMG_0042"
            }, 0, 422, 429);

        /// <summary>
        /// Catel property registrations; each backs the same-named property below through
        /// GetValue/SetValue, which raise change notifications.
        /// </summary>
        public static readonly PropertyData ExportProfileProperty =
            RegisterProperty(nameof(ExportProfile), typeof(OriginalImagesExportProfile));

        public static readonly PropertyData FrameNameTemplateProperty =
            RegisterProperty(nameof(FrameNameTemplate), typeof(string));

        public static readonly PropertyData FrameNameTemplatesProperty =
            RegisterProperty(nameof(FrameNameTemplates), typeof(Dictionary<string, string>));

        public static readonly PropertyData FrameNameExampleProperty =
            RegisterProperty(nameof(FrameNameExample), typeof(string));

        public static readonly PropertyData RawExportStrategyProperty =
            RegisterProperty(nameof(RawExportStrategy), typeof(OriginalImagesRawExportStrategy));

        public static readonly PropertyData ShouldOpenExportedImagesDirectoryOnCompletionProperty =
            RegisterProperty(nameof(ShouldOpenExportedImagesDirectoryOnCompletion), typeof(bool));

        public static readonly PropertyData ShouldCreateSubdirectoryProperty =
            RegisterProperty(nameof(ShouldCreateSubdirectory), typeof(SubdirectoryCreationOption));

        /// <summary>
        /// Created in InitializeAsync and stopped in CloseAsync; it is null before initialization.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Holds template text rather than a preset display name once a preset has been chosen. It
        /// starts as the profile's current template.
        /// </summary>
        private string _selectedFrameNameTemplate;

        /// <summary>
        /// Initializes a new instance of the <see cref="OriginalImagesExportProfileViewModel"/> class.
        /// </summary>
        /// <param name="exportProfile">A photo set export profile to edit.</param>
        /// <param name="projectManager">An instance of <see cref="IProjectManager"/>.</param>
        /// <param name="exportBackgroundProcessRunnerService">An instance of <see cref="IExportBackgroundProcessRunnerService"/>.</param>
        /// <param name="messageService">An instance of <see cref="IMessageService"/>.</param>
        /// <param name="languageService">An instance of <see cref="ILanguageService"/>.</param>
        /// <param name="ribbonBackstageControlService">The ribbon backstage control service.</param>
        /// <param name="applicationConfigurationProviderService">The application configuration provider service.</param>
        public OriginalImagesExportProfileViewModel(OriginalImagesExportProfile exportProfile,
            IProjectManager projectManager, IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService, IMessageService messageService, ILanguageService languageService, IRibbonBackstageControlService ribbonBackstageControlService, IApplicationConfigurationProviderService applicationConfigurationProviderService)
            : base(languageService)
        {
            // The model is assigned first so that the mapped properties, including
            // FrameNameTemplate, are filled from the profile before the template is read at the
            // end of the constructor.
            ExportProfile = exportProfile;
            // The active project is looked up each time the command runs, not at construction. The
            // `as` cast passes null on when the active project is not a Project.
            Export = new TaskCommand(async () =>
            {
                var project = projectManager.ActiveProject as Project;
                await exportBackgroundProcessRunnerService.RunExport(project, exportProfile);
            });

            // Keys are localized display names and values are the template text. The collection
            // initializer calls Add, so two presets whose names localize to the same string would
            // throw here.
            FrameNameTemplates = new Dictionary<string, string>()
            {
                {LanguageService.GetString("Frame number X_Y"), "{{ FrameNumberX }}_{{ FrameNumberY }}"},
                {LanguageService.GetString("Frame number X_Y with leading zeroes"), "{{ FrameNumberX | format: '000' }}_{{ FrameNumberY | format: '000' }}"},
                {LanguageService.GetString("Frame number X_Y with product code"), "{{ ProductCode }}_{{ FrameNumberX }}_{{ FrameNumberY }}"},
                {LanguageService.GetString("Product code with single frame number"), "{{ ProductCode }}_{{ SingleFrameNumber }}"},
            };
            _selectedFrameNameTemplate = FrameNameTemplate;
        }

        /// <summary>
        /// Gets or sets the export profile.
        /// </summary>
        /// <value>The export profile.</value>
        [Model(SupportIEditableObject = true)]
        public OriginalImagesExportProfile ExportProfile
        {
            get { return GetValue<OriginalImagesExportProfile>(ExportProfileProperty); }
            set { SetValue(ExportProfileProperty, value); }
        }

        /// <summary>
        /// Gets or sets name template.
        /// </summary>
        [ViewModelToModel]
        public string FrameNameTemplate
        {
            get { return GetValue<string>(FrameNameTemplateProperty); }
            set { SetValue(FrameNameTemplateProperty, value); }
        }

        public Dictionary<string, string> FrameNameTemplates
        {
            get { return GetValue<Dictionary<string, string>>(FrameNameTemplatesProperty); }
            set { SetValue(FrameNameTemplatesProperty, value); }
        }

        public string SelectedFrameNameTemplate
        {
            get { return _selectedFrameNameTemplate; }
            set
            {
                // Setting the current value again does nothing and raises no notification. Any
                // other null value reaches ContainsKey, which throws ArgumentNullException.
                if (value == _selectedFrameNameTemplate)
                {
                    return;
                }

                // A preset display name is replaced by its template, and any other string is kept
                // as a custom template. For example, choosing the localized "Product code with
                // single frame number" stores "{{ ProductCode }}_{{ SingleFrameNumber }}", so the
                // getter then returns template text, not the name that was set.
                var selected = FrameNameTemplates.ContainsKey(value) ? FrameNameTemplates[value] : value;
                _selectedFrameNameTemplate = selected;

                // Pushes the template into the profile through the model mapping. The preview is
                // not refreshed here; the next timer tick picks up the change.
                FrameNameTemplate = selected;
                RaisePropertyChanged(nameof(SelectedFrameNameTemplate));

            }
        }

        /// <summary>
        /// The whole English text serves as the lookup key, so changing its wording requires
        /// matching changes in the translations.
        /// </summary>
        public string LocalizedFrameNameTemplateTooltip
        {
            get
            {
                return LanguageService.GetString(
                    "Template should follow DotLiquid syntax. Available objects are:\n" +
                    " - FrameNumberX: number of frame inside image row;\n" +
                    " - FrameNumberY: number of frame inside image column;\n" +
                    " - SourceName: filename received from camera or original filename of imported image;\n" +
                    " - ProductCode: product code that was entered before photo shooting;\n" +
                    " - DateTimeNow: current local date and time;\n" +
                    " - DateTimeUtcNow: current UTC date and time;\n" +
                    " - SingleFrameNumber: number of frame, increased automatically.\n\n" +
                    "Example of resulting frame name is provided below.");
            }
        }

        public string FrameNameExample
        {
            get { return GetValue<string>(FrameNameExampleProperty); }
            set { SetValue(FrameNameExampleProperty, value); }
        }

        /// <summary>
        /// Each of these three properties mirrors the same-named property on ExportProfile, so
        /// edits write straight into the profile being edited.
        /// </summary>
        [ViewModelToModel(nameof(ExportProfile))]
        public OriginalImagesRawExportStrategy RawExportStrategy
        {
            get { return GetValue<OriginalImagesRawExportStrategy>(RawExportStrategyProperty); }
            set { SetValue(RawExportStrategyProperty, value); }
        }

        [ViewModelToModel(nameof(ExportProfile))]
        public bool ShouldOpenExportedImagesDirectoryOnCompletion
        {
            get { return GetValue<bool>(ShouldOpenExportedImagesDirectoryOnCompletionProperty); }
            set { SetValue(ShouldOpenExportedImagesDirectoryOnCompletionProperty, value); }
        }

        [ViewModelToModel(nameof(ExportProfile))]
        public SubdirectoryCreationOption ShouldCreateSubdirectory
        {
            get { return GetValue<SubdirectoryCreationOption>(ShouldCreateSubdirectoryProperty); }
            set { SetValue(ShouldCreateSubdirectoryProperty, value); }
        }

        public TaskCommand Export { get; }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);
            // Polls instead of reacting to template changes, so the preview trails an edit by up
            // to half a second.
            _timer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(500)};
            _timer.Tick += (sender, args) =>
            {
                try
                {
                    // Renders the profile's current template against the sample frame and appends
                    // ".jpg" for display.
                    FrameNameExample = ExportProfile.GetFrameName(TemplateExample) + ".jpg";
                }
                catch (Exception)
                {
                    // Any failure while rendering, such as a malformed template, is shown as this
                    // marker instead of escaping from the tick handler.
                    FrameNameExample = "INCORRECT_TEMPLATE";
                }
                
            };
            _timer.Start();
        }

        protected override async Task CloseAsync()
        {
            // A started DispatcherTimer keeps ticking until stopped, so stopping it here ends
            // preview updates once the view model closes.
            _timer.Stop();
            await base.CloseAsync().ConfigureAwait(false);
        }
    }
}
