/*
 * Holds the settings of an HTML player export profile for editing, then runs the export for the
 * active project. The profile's list of zoom percentages becomes one flag per level. Levels above
 * 100% stay allowed only while the chosen output resolution, scaled by that level, fits within the
 * original images. The resolution picker is rebuilt from the active project, and each change to
 * its width or height copies the resolution into the profile and re-checks the zoom limits.
 * Saving, and the Export command, turn the flags back into the profile's zoom list.
 */
namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Catel;
    using Catel.Fody;
    using Catel.MVVM;
    using Catel.Services;
    using Core.ProjectManagement.Extensions;
    using Core.ProjectManagement.Models;
    using Localization.ViewModels;
    using Models;
    using Orc.ProjectManagement;
    using Valmetra.Photo3DStudio.Services.Export.Interfaces;

    internal class HtmlPlayerExportProfileViewModel : LocalizedViewModelBase
    {
        #region Fields

        /// <summary>
        /// Read both when the resolution settings are rebuilt and when Export runs, so each uses
        /// whichever project is active at that moment.
        /// </summary>
        private readonly IProjectManager _projectManager;

        #endregion
        
        #region Constructors
        public HtmlPlayerExportProfileViewModel(HtmlPlayerExportProfile exportProfile, IProjectManager projectManager, IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService, ILanguageService languageService) : base(languageService)
        {
            _projectManager = projectManager;

            ExportProfile = exportProfile;

            // A blank or whitespace-only preloader text is replaced with the localized default;
            // any other text is kept.
            if (string.IsNullOrWhiteSpace(ExportProfile.PreloaderText))
            {
                ExportProfile.PreloaderText = languageService.GetString("Click to view 3D photo");
            }

            Export = new TaskCommand(async () =>
            {
                // Project and settings are read when the command runs, not when the view model is
                // built.
                Project project = _projectManager.ActiveProject as Project;

                // Writes the current zoom flags into the profile first; without this the export
                // would use the zoom list loaded at construction.
                SaveZoomSettings();

                await exportBackgroundProcessRunnerService.RunExport(project, exportProfile);
            });

            IsGeneratingZoom20 = ExportProfile.ZoomLevels.Contains(20);
            IsGeneratingZoom50 = ExportProfile.ZoomLevels.Contains(50);
            IsGeneratingZoom100 = ExportProfile.ZoomLevels.Contains(100);
            IsGeneratingZoom150 = ExportProfile.ZoomLevels.Contains(150);
            IsGeneratingZoom200 = ExportProfile.ZoomLevels.Contains(200);
            IsGeneratingZoom300 = ExportProfile.ZoomLevels.Contains(300);
            IsGeneratingZoom400 = ExportProfile.ZoomLevels.Contains(400);
            IsGeneratingZoom800 = ExportProfile.ZoomLevels.Contains(800);

            OnDefaultSettingsUpdateRequired();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Catel exposes the listed model properties directly on this view model, and the model
        /// takes part in IEditableObject editing.
        /// </summary>
        [Model(SupportIEditableObject = true)]
        [Expose("PreloaderText")]
        [Expose("AutoLoad")]
        [Expose("AutoPlay")]
        [Expose("PlayOnClick")]
        [Expose("Reverse")]
        [Expose("RotationSpeed")]
        [Expose("JpegQuality")]
        [Expose("ShouldCreateSubdirectory")]
        public HtmlPlayerExportProfile ExportProfile { get; private set; }

        public ExportResolutionPicker ResolutionPicker { get; private set; }

        /// <summary>
        /// Per-level checkbox state; only the levels above 100% are ever cleared by the resolution
        /// check.
        /// </summary>
        public bool IsGeneratingZoom20 { get; set; }

        public bool IsGeneratingZoom50 { get; set; }

        public bool IsGeneratingZoom100 { get; set; }

        public bool IsGeneratingZoom150 { get; set; }

        public bool IsGeneratingZoom200 { get; set; }

        public bool IsGeneratingZoom300 { get; set; }

        public bool IsGeneratingZoom400 { get; set; }

        public bool IsGeneratingZoom800 { get; set; }

        /// <summary>
        /// Computed only in RefreshZoomSettings; all are true when no original images are
        /// available.
        /// </summary>
        public bool CanUseZoom150 { get; private set; }

        public bool CanUseZoom200 { get; private set; }

        public bool CanUseZoom300 { get; private set; }

        public bool CanUseZoom400 { get; private set; }

        public bool CanUseZoom800 { get; private set; }

        /// <summary>
        /// True when at least one level above 100% is blocked, so it stays false whenever the
        /// original images are unavailable.
        /// </summary>
        public bool IsAnyZoomBlocked => !CanUseZoom150 || !CanUseZoom200 || !CanUseZoom300 || !CanUseZoom400 || !CanUseZoom800;

        public TaskCommand Export { get; }

        #endregion

        /// <summary>
        /// Each call builds a new picker from the processed image size and the profile's stored
        /// resolution, subscribes to it, and refreshes the zoom limits.
        /// </summary>
        public void OnDefaultSettingsUpdateRequired()
        {
            var processedImageSize = ((_projectManager.ActiveProject as Project)?.ProjectContent as PhotoSet).GetProcessedImageSize();
            ResolutionPicker = new ExportResolutionPicker(processedImageSize.Width, processedImageSize.Height, ExportProfile.ResolutionX, ExportProfile.ResolutionY, ExportProfile.IsCustomResolution);
            ResolutionPicker.PropertyChanged += SelectedResolutionOnPropertyChanged;
            RefreshZoomSettings();
        }

        /// <summary>
        /// Zoom flags are written into the profile before the base save runs, so the saved profile
        /// carries them.
        /// </summary>
        protected override Task<bool> SaveAsync()
        {
            SaveZoomSettings();

            return base.SaveAsync();
        }

        private void SelectedResolutionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only width and height changes trigger a refresh; other picker property changes are
            // ignored here.
            if (e.PropertyName == nameof(ResolutionPicker.ResolutionX) || e.PropertyName == nameof(ResolutionPicker.ResolutionY))
            {
                RefreshZoomSettings();
            }
        }

        private void RefreshZoomSettings()
        {
            // The profile always follows the picker, so the saved or exported resolution is
            // whatever was last refreshed.
            ExportProfile.ResolutionX = ResolutionPicker.ResolutionX;
            ExportProfile.ResolutionY = ResolutionPicker.ResolutionY;
            ExportProfile.IsCustomResolution = ResolutionPicker.IsCustomResolution;

            if (ResolutionPicker.IsOriginalImagesAvailable)
            {
                // Both scaled sides must fit, and Convert.ToInt32 rounds to nearest, ties to even.
                // Example: output 1000×800 with originals 2000×1600 gives 150% as 1500×1200
                // (fits), 200% as 2000×1600 (fits, equal is allowed), and 300% as 3000×2400
                // (blocked).
                CanUseZoom150 = Convert.ToInt32(ResolutionPicker.ResolutionX * 1.5) <= ResolutionPicker.OriginalImageResolutionX &
                                Convert.ToInt32(ResolutionPicker.ResolutionY * 1.5) <= ResolutionPicker.OriginalImageResolutionY;

                CanUseZoom200 = Convert.ToInt32(ResolutionPicker.ResolutionX * 2) <= ResolutionPicker.OriginalImageResolutionX &
                                Convert.ToInt32(ResolutionPicker.ResolutionY * 2) <= ResolutionPicker.OriginalImageResolutionY;

                CanUseZoom300 = Convert.ToInt32(ResolutionPicker.ResolutionX * 3) <= ResolutionPicker.OriginalImageResolutionX &
                                Convert.ToInt32(ResolutionPicker.ResolutionY * 3) <= ResolutionPicker.OriginalImageResolutionY;

                CanUseZoom400 = Convert.ToInt32(ResolutionPicker.ResolutionX * 4) <= ResolutionPicker.OriginalImageResolutionX &
                                Convert.ToInt32(ResolutionPicker.ResolutionY * 4) <= ResolutionPicker.OriginalImageResolutionY;

                CanUseZoom800 = Convert.ToInt32(ResolutionPicker.ResolutionX * 8) <= ResolutionPicker.OriginalImageResolutionX &
                                Convert.ToInt32(ResolutionPicker.ResolutionY * 8) <= ResolutionPicker.OriginalImageResolutionY;
            }
            else
            {
                CanUseZoom150 = CanUseZoom200 = CanUseZoom300 = CanUseZoom400 = CanUseZoom800 = true;
            }

            // Clears a chosen level that is now blocked; a level that becomes allowed again is not
            // re-checked automatically.
            IsGeneratingZoom150 &= CanUseZoom150;
            IsGeneratingZoom200 &= CanUseZoom200;
            IsGeneratingZoom300 &= CanUseZoom300;
            IsGeneratingZoom400 &= CanUseZoom400;
            IsGeneratingZoom800 &= CanUseZoom800;
        }

        private void SaveZoomSettings()
        {
            // Levels are added in ascending order, so the profile's list is always sorted and has
            // no duplicates.
            var zoomLevels = new System.Collections.Generic.List<int>();

            if (IsGeneratingZoom20)
            {
                zoomLevels.Add(20);
            }

            if (IsGeneratingZoom50)
            {
                zoomLevels.Add(50);
            }

            if (IsGeneratingZoom100)
            {
                zoomLevels.Add(100);
            }

            if (IsGeneratingZoom150)
            {
                zoomLevels.Add(150);
            }

            if (IsGeneratingZoom200)
            {
                zoomLevels.Add(200);
            }

            if (IsGeneratingZoom300)
            {
                zoomLevels.Add(300);
            }

            if (IsGeneratingZoom400)
            {
                zoomLevels.Add(400);
            }

            if (IsGeneratingZoom800)
            {
                zoomLevels.Add(800);
            }

            // The profile's previous zoom list is replaced entirely, not merged.
            ExportProfile.ZoomLevels = zoomLevels;
        }
    }
}
