/*
 * Backs the editor for an export profile's output naming and location. ExportProfileBase is the
 * Catel model, and several of its settings are mirrored here. A preview of the resulting image
 * name comes from the profile plus a template model, which the factory creates once in the
 * constructor. The preview is recomputed at initialization, when the template text or the template
 * flag changes, and every 500 ms by a DispatcherTimer that InitializeAsync starts and CloseAsync
 * stops. SelectedImageNameTemplate turns a preset name from ImageNameTemplates, filled in
 * InitializeAsync, into template text.
 */
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    public class ExportProfileBaseViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Built once from the profile passed to the constructor; it is not rebuilt if
        /// ExportProfile is later replaced.
        /// </summary>
        private readonly ExportImageNameTemplateModel _exportImageNameTemplateModel;
        /// <summary>
        /// Created and started in InitializeAsync and stopped in CloseAsync.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Plain backing field rather than a Catel property. After a selection it holds the
        /// template text, not the preset name, so the setter raises the change notification itself.
        /// </summary>
        private string _selectedImageNameTemplate;

        public ExportProfileBaseViewModel(ExportProfileBase exportProfile, ILanguageService languageService, IExportImageNameTemplateModelFactory exportImageNameTemplateModelFactory)
            : base(languageService)
        {
            ExportProfile = exportProfile;
            _exportImageNameTemplateModel = exportImageNameTemplateModelFactory.Create(exportProfile);
        }

        /// <summary>
        /// With IEditableObject support, Catel begins an edit on the profile when the view model
        /// initializes and ends or cancels it on save or cancel, so these edits can be rolled back.
        /// </summary>
        [Model(SupportIEditableObject = true)]
        public ExportProfileBase ExportProfile
        {
            get { return GetValue<ExportProfileBase>(ExportProfileProperty); }
            set { SetValue(ExportProfileProperty, value); }
        }

        public static readonly PropertyData ExportProfileProperty = RegisterProperty(nameof(ExportProfile), typeof(ExportProfileBase), default(ExportProfileBase));

        /// <summary>
        /// Without arguments this maps to the same-named property on the single model,
        /// ExportProfile.
        /// </summary>
        [ViewModelToModel]
        public bool IsUsingImageNameTemplate
        {
            get { return GetValue<bool>(IsUsingImageNameTemplateProperty); }
            set { SetValue(IsUsingImageNameTemplateProperty, value); }
        }

        /// <summary>
        /// The change callback refreshes the preview whenever the flag is toggled.
        /// </summary>
        public static readonly PropertyData IsUsingImageNameTemplateProperty = RegisterProperty(nameof(IsUsingImageNameTemplate), typeof(bool), default(bool), (sender, e) => ((ExportProfileBaseViewModel)sender).OnIsUsingImageNameTemplateChanged());

        [ViewModelToModel]
        public string ImageNameTemplate
        {
            get { return GetValue<string>(ImageNameTemplateProperty); }
            set { SetValue(ImageNameTemplateProperty, value); }
        }

        /// <summary>
        /// The callback runs for any change of the template text, including one made through
        /// SelectedImageNameTemplate.
        /// </summary>
        public static readonly PropertyData ImageNameTemplateProperty = RegisterProperty(nameof(ImageNameTemplate), typeof(string), default(string), (sender, e) => ((ExportProfileBaseViewModel)sender).OnImageNameTemplateChanged());

        /// <summary>
        /// Written only by OnImageNameTemplateChanged; views can only read it.
        /// </summary>
        public string ImageNameWithAppliedTemplate
        {
            get { return GetValue<string>(ImageNameWithAppliedTemplateProperty); }
            private set { SetValue(ImageNameWithAppliedTemplateProperty, value); }
        }

        public static readonly PropertyData ImageNameWithAppliedTemplateProperty = RegisterProperty(nameof(ImageNameWithAppliedTemplate), typeof(string), default(string));

        /// <summary>
        /// Null until InitializeAsync fills it. Keys are localized display names and values are
        /// template text.
        /// </summary>
        public Dictionary<string, string> ImageNameTemplates
        {
            get { return GetValue<Dictionary<string, string>>(ImageNameTemplatesProperty); }
            set { SetValue(ImageNameTemplatesProperty, value); }
        }

        public static readonly PropertyData ImageNameTemplatesProperty = RegisterProperty(nameof(ImageNameTemplates), typeof(Dictionary<string, string>), default(Dictionary<string, string>));

        [ViewModelToModel(nameof(ExportProfile), "ImageName")]
        public string ImageName
        {
            get { return GetValue<string>(ImageNameProperty); }
            set { SetValue(ImageNameProperty, value); }
        }

        public static readonly PropertyData ImageNameProperty = RegisterProperty(nameof(ImageName), typeof(string), default(string));

        [ViewModelToModel(nameof(ExportProfile), "NameConflictHandlingStrategy")]
        public ExportNameConflictHandlingStrategy NameConflictHandlingStrategy
        {
            get { return GetValue<ExportNameConflictHandlingStrategy>(NameConflictHandlingStrategyProperty); }
            set { SetValue(NameConflictHandlingStrategyProperty, value); }
        }

        public static readonly PropertyData NameConflictHandlingStrategyProperty = RegisterProperty(nameof(NameConflictHandlingStrategy), typeof(ExportNameConflictHandlingStrategy), default(ExportNameConflictHandlingStrategy));

        [ViewModelToModel(nameof(ExportProfile), "RootDirectoryPath")]
        public string RootDirectoryPath
        {
            get { return GetValue<string>(RootDirectoryPathProperty); }
            set { SetValue(RootDirectoryPathProperty, value); }
        }

        public static readonly PropertyData RootDirectoryPathProperty = RegisterProperty(nameof(RootDirectoryPath), typeof(string), default(string));

        /// <summary>
        /// Depends only on whether the profile is a cloud export profile. OnPropertyChanged
        /// re-raises it when ExportProfile changes.
        /// </summary>
        public Visibility ExportDirectoryVisibility => VisibilityHelper.GetNegateVisibility(ExportProfile is PhotoSetToCloudExportProfile, Visibility.Visible, Visibility.Collapsed);

        public Visibility ImageNameVisibility => VisibilityHelper.GetNegateVisibility(IsUsingImageNameTemplate, Visibility.Visible, Visibility.Collapsed);

        public Visibility ImageNameWithAppliedTemplateVisibility => VisibilityHelper.GetVisibility(IsUsingImageNameTemplate, Visibility.Collapsed, Visibility.Visible);

        /// <summary>
        /// The English text serves as the localization key.
        /// </summary>
        public string LocalizedImageTemplateTooltip => LanguageService.GetString("Template should follow DotLiquid syntax. Available objects are:\n - ImageNumber: number of image, increased automatically;\n - DateTimeNow: current local date and time;\n - DateTimeUtcNow: current UTC date and time;\n - ProductCode: product code that was entered before photo shooting.");

        public string SelectedImageNameTemplate
        {
            get { return _selectedImageNameTemplate; }
            set
            {
                // The comparison is against the stored template text, so choosing the already
                // selected preset by its name still goes through the lookup below.
                if (value == _selectedImageNameTemplate)
                {
                    return;
                }

                // A known preset name is replaced by its text: the localized "Timestamp" becomes
                // the DateTimeNow date template. Any other value, such as text typed in directly,
                // is used as the template unchanged.
                var template = ImageNameTemplates.ContainsKey(value) ? ImageNameTemplates[value] : value;

                _selectedImageNameTemplate = template;
                // This writes through to the profile, and its change callback refreshes the
                // preview.
                ImageNameTemplate = template;

                RaisePropertyChanged(nameof(SelectedImageNameTemplate));
            }
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);

            // Produces an initial preview before the first timer tick.
            OnImageNameTemplateChanged();

            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            // Periodic re-evaluation keeps a preview that uses time values such as DateTimeNow
            // current, even when nothing is edited.
            _timer.Tick += (sender, args) => OnImageNameTemplateChanged();
            _timer.Start();

            ImageNameTemplates = new Dictionary<string, string>
            {
                { LanguageService.GetString("Product code (image number if not present)"), "{{ ProductCode }}" },
                { LanguageService.GetString("Timestamp"), "{{DateTimeNow | date: \"yyyy-MM-dd-THH-mm-ss\"}}" },
                { LanguageService.GetString("Product code split to subdirectories"), "{{ ProductCode | join: '\\' }}" }
            };

            // Seeded straight into the field, bypassing the setter, so the preset lookup does not
            // run and the profile's template is not written back on open.
            _selectedImageNameTemplate = ImageNameTemplate;
            RaisePropertyChanged(nameof(SelectedImageNameTemplate));
        }

        protected override async Task CloseAsync()
        {
            // Stops the ticks so the preview is no longer recomputed after the view model closes.
            _timer.Stop();

            await base.CloseAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The visibility properties are computed and not registered, so their notifications are
        /// forwarded from changes to the properties they depend on.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == nameof(ExportProfile))
            {
                RaisePropertyChanged(nameof(ExportDirectoryVisibility));
            }

            if (e.PropertyName == nameof(IsUsingImageNameTemplate))
            {
                RaisePropertyChanged(nameof(ImageNameVisibility));
                RaisePropertyChanged(nameof(ImageNameWithAppliedTemplateVisibility));
            }
        }

        private void OnIsUsingImageNameTemplateChanged()
        {
            OnImageNameTemplateChanged();
        }

        private void OnImageNameTemplateChanged()
        {
            // The result depends on both the current profile state and the template model built in
            // the constructor.
            ImageNameWithAppliedTemplate = ExportProfile.GetImageNameWithAppliedTemplate(_exportImageNameTemplateModel);
        }
    }
}
