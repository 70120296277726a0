/*
 * Shared base for quick export settings groups, editing the model's list of export profiles. Each
 * Add command asks the profile factory for a profile of one type and appends it to ExportProfiles,
 * which maps to the collection on SettingsGroup. Edit opens a dialog on the chosen profile, and
 * Remove deletes it once the user confirms. Between initialize and close, a collection handler
 * keeps IsExportProfilesNotEmpty up to date in the view.
 */
using System;
using System.Collections.Specialized;
using Catel.MVVM;
using Catel.Services;
using JetBrains.Annotations;
using Orchestra.Services.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;


namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    /// <summary>
    /// View model for the QuickExportSettingsGroupBase model.
    /// </summary>
    public abstract class QuickExportSettingsGroupViewModelBase : ProjectSettingsGroupBaseViewModel
    {
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IUIVisualizerService _uiVisualizerService;
        private readonly IMessageService _messageService;
        private readonly ILanguageServiceExtended _languageService;

        protected QuickExportSettingsGroupViewModelBase([NotNull] QuickExportSettingsGroupBase settingsGroup,
                                                        [NotNull] IViewModelFactory viewModelFactory,
                                                        [NotNull] IUIVisualizerService uiVisualizerService,
                                                        [NotNull] IMessageService messageService,
                                                        [NotNull] ILanguageServiceExtended languageService,
                                                        [NotNull] IExportProfileFactoryService profileFactory) : base(languageService)
        {
            this.SettingsGroup = settingsGroup;

            _languageService = languageService;
            _viewModelFactory = viewModelFactory;
            _uiVisualizerService = uiVisualizerService;
            _messageService = messageService;

            // Because ExportProfiles maps to the model, each add lands directly in the settings
            // group's collection and fires the collection handler.
            AddOriginalImagesExportProfile = new Command(() => ExportProfiles.Add(profileFactory.CreateExportProfile<OriginalImagesExportProfile>()));
            AddProcessedImagesExportProfile = new Command(() => ExportProfiles.Add(profileFactory.CreateExportProfile<ProcessedImagesExportProfile>()));
            AddHtmlPlayerExportProfile = new Command(() => ExportProfiles.Add(profileFactory.CreateExportProfile<HtmlPlayerExportProfile>()));
            AddPhotoSetToVideoExportProfile = new Command(() => ExportProfiles.Add(profileFactory.CreateExportProfile<PhotoSetToVideoExportProfile>()));
            AddPhotoSetToCloudExportProfile = new Command(() => ExportProfiles.Add(profileFactory.CreateExportProfile<PhotoSetToCloudExportProfile>()));
            AddImageAtlasExportProfile = new Command(() => ExportProfiles.Add(profileFactory.CreateExportProfile<ImageAtlasExportProfile>()));

            EditExportProfile = new TaskCommand<ExportProfileBase>(ExecuteEditExportProfile);
            RemoveExportProfile = new TaskCommand<ExportProfileBase>(ExecuteRemoveExportProfile);
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public QuickExportSettingsGroupBase SettingsGroup { get; set; }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [ViewModelToModel]
        public System.Collections.ObjectModel.ObservableCollection<ExportProfileBase> ExportProfiles { get; set; }

        /// <summary>
        /// Read from the collection each time; the change notification comes from
        /// ExportProfilesOnCollectionChanged, not from this getter.
        /// </summary>
        public bool IsExportProfilesNotEmpty
        {
            get { return ExportProfiles.Count != 0; }
        }

        public Command AddOriginalImagesExportProfile
        {
            get;
        }

        public Command AddProcessedImagesExportProfile
        {
            get;
        }

        public Command AddHtmlPlayerExportProfile
        {
            get;
        }

        public Command AddPhotoSetToVideoExportProfile
        {
            get;
        }

        public Command AddPhotoSetToCloudExportProfile
        {
            get;
        }

        public Command AddImageAtlasExportProfile
        {
            get;
        }

        public TaskCommand<ExportProfileBase> EditExportProfile
        {
            get;
        }

        public TaskCommand<ExportProfileBase> RemoveExportProfile
        {
            get;
        }

        protected override async System.Threading.Tasks.Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The handler watches the collection instance that exists at this point; adds and
            // removes both raise IsExportProfilesNotEmpty.
            ExportProfiles.CollectionChanged += this.ExportProfilesOnCollectionChanged;
        }

        protected override async System.Threading.Tasks.Task CloseAsync()
        {
            await base.CloseAsync();
            // Unsubscribed after base close so the closed view model is no longer called for this
            // collection.
            ExportProfiles.CollectionChanged -= this.ExportProfilesOnCollectionChanged;
        }

        private async System.Threading.Tasks.Task ExecuteEditExportProfile(ExportProfileBase exportProfile)
        {

            // Passes the profile itself as the editor's model and no parent view model, so changes
            // are made to the same profile object held in the list.
            var viewModel = _viewModelFactory.CreateViewModel<QuickExportProfileEditorViewModel>(exportProfile, null);
            // The dialog result is ignored, so the list takes no further action after the editor
            // closes.
            await _uiVisualizerService.ShowAsync(viewModel);
        }

        private async System.Threading.Tasks.Task ExecuteRemoveExportProfile(ExportProfileBase exportProfile)
        {
            var messageResult = await _messageService.ShowAsync(_languageService.CurrentCatalog.GetString("Are you sure you want to delete quick export profile?"),
                _languageService.CurrentCatalog.GetString("Confirmation"), MessageButton.YesNo,
                MessageImage.Question);

            // Accepts both Yes and OK as confirmation, and any other answer leaves the list
            // unchanged.
            if (messageResult == MessageResult.Yes || messageResult == MessageResult.OK)
            {
                // Removal from the mapped collection removes the profile from the settings group
                // and raises the emptiness notification.
                ExportProfiles.Remove(exportProfile);
            }
        }

        private void ExportProfilesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsExportProfilesNotEmpty));
        }
    }
}
