/*
 * Exposes one project's 3D photo shooting settings group to the settings UI and keeps the group's
 * product code in step with the owning project. Most properties are Catel [ViewModelToModel]
 * mirrors of same-named properties on SettingsGroup, the single [Model] property, so edits reach
 * the settings object directly. The constructor finds the project whose settings contain this
 * group and subscribes to its PropertyChanged. From then on, ProductCode flows both ways: project
 * changes are copied into the view model, and view model changes are written back to the project.
 * The Visibility properties are computed from ShootingType and PhotosCountY and re-announced from
 * OnPropertyChanged. CloseAsync removes the project subscription.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Catel.Data;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using PCS = System.ComponentModel;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    internal sealed class PhotoShootingSettingsGroupViewModel : ProjectSettingsGroupBaseViewModel
    {
        /// <summary>
        /// Used only to make commands re-query their CanExecute state when AppendSinglePhotos
        /// changes on the model.
        /// </summary>
        private readonly ICommandManager _commandManager;
        /// <summary>
        /// The project that owns SettingsGroup, resolved once in the constructor. Its
        /// PropertyChanged subscription lives until CloseAsync runs.
        /// </summary>
        private readonly Project _project;

        /// <summary>
        /// Fixed choices for delay settings, in ascending order from zero to 120000 ms (two
        /// minutes).
        /// </summary>
        public TimeSpan[] AvailableRotationDelayValues { get; } =
        {
            TimeSpan.Zero,
            TimeSpan.FromMilliseconds(250),
            TimeSpan.FromMilliseconds(500),
            TimeSpan.FromMilliseconds(1000),
            TimeSpan.FromMilliseconds(1500),
            TimeSpan.FromMilliseconds(2000),
            TimeSpan.FromMilliseconds(3000),
            TimeSpan.FromMilliseconds(4000),
            TimeSpan.FromMilliseconds(6000),
            TimeSpan.FromMilliseconds(10000),
            TimeSpan.FromMilliseconds(20000),
            TimeSpan.FromMilliseconds(40000),
            TimeSpan.FromMilliseconds(60000),
            TimeSpan.FromMilliseconds(120000)
        };

        /// <summary>
        /// Fixed choices offered for the video acceleration offset, in ascending order.
        /// </summary>
        public int[] AvailableVideoAccelerationOffsetValues { get; } =
        {
            15, 30, 60, 90, 120
        };

        public PhotoShootingSettingsGroupViewModel(
            PhotoShootingSettingsGroup settingsGroup,
            ILanguageService languageService,
            IProjectManager projectManager,
            ICommandManager commandManager, 
            IValmetraDevicesManagerService devicesManagerService)
            : base(languageService)
        {
            _commandManager = commandManager;
            SettingsGroup = settingsGroup;
            // Single throws if no loaded project contains this group, or if more than one does.
            // Cast throws if any entry in Projects is not a Project. The match relies on the
            // Contains equality of the group instance.
            _project = projectManager.Projects.Cast<Project>().Single(p => p.Settings.SettingsGroups.Contains(settingsGroup));

            // The handler does not filter by property name, so every project property change
            // re-copies the product code.
            _project.PropertyChanged += OnProjectPropertyChanged;

            // Initial sync. ProductCode starts as null, so a non-null project code changes the
            // value and fires OnProductCodeChanged. That callback writes the same code back to the
            // project.
            ProductCode = _project.ProductCode;
        }

        /// <summary>
        /// Receives property changes raised by the model, SettingsGroup, as opposed to this view
        /// model's own properties.
        /// </summary>
        protected override void OnModelPropertyChanged(object sender, PCS.PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            // Commands elsewhere depend on AppendSinglePhotos. Without this call, their enabled
            // state would stay stale after the setting is toggled.
            if (e.PropertyName == nameof(SettingsGroup.AppendSinglePhotos))
            {
                _commandManager.InvalidateCommands();
            }
        }

        /// <summary>
        /// The English text doubles as the lookup key for the localized title.
        /// </summary>
        public override string Title => LanguageService.GetString("3D photo settings");

        /// <summary>
        /// Shown only for more than one vertical row. For example, PhotosCountY of 1 or 0 gives
        /// false, and 2 gives true. No backing store exists, so OnPropertyChanged must raise it
        /// when PhotosCountY changes.
        /// </summary>
        public Visibility VerticalOptionsVisibility => (PhotosCountY > 1).GetVisibility(Visibility.Collapsed);

        public Visibility StandardOnlyOptionsVisibility => (ShootingType == PhotoShootingType.Standard).GetVisibility(Visibility.Collapsed);

        public Visibility VideoOnlyOptionsVisibility => (ShootingType == PhotoShootingType.Video).GetVisibility(Visibility.Collapsed);

        /// <summary>
        /// True for both Standard and Continuous, so Video is the only shooting type that hides
        /// these options.
        /// </summary>
        public Visibility StandardAndContinuousOnlyOptionsVisibility => (ShootingType == PhotoShootingType.Standard || ShootingType == PhotoShootingType.Continuous).GetVisibility(Visibility.Collapsed);

        /// <summary>
        /// Gets or sets the product code.
        /// </summary>
        public string ProductCode
        {
            get => GetValue<string>(ProductCodeProperty);
            set => SetValue(ProductCodeProperty, value);
        }

        /// <summary>
        /// The change callback pushes every new value into the project. This is the view model to
        /// project half of the two-way sync.
        /// </summary>
        public static readonly PropertyData ProductCodeProperty = RegisterProperty(nameof(ProductCode), typeof(string), null,
            (sender, e) => ((PhotoShootingSettingsGroupViewModel)sender).OnProductCodeChanged());

        /// <summary>
        /// Gets or sets the settings group value.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public PhotoShootingSettingsGroup SettingsGroup
        {
            get => GetValue<PhotoShootingSettingsGroup>(SettingsGroupProperty);
            set => SetValue(SettingsGroupProperty, value);
        }

        /// <summary>
        /// SupportIEditableObject = false stops Catel from wrapping the model in
        /// BeginEdit/CancelEdit. Mapped edits therefore land on the settings object immediately,
        /// and cancelling the view model does not roll them back.
        /// </summary>
        public static readonly PropertyData SettingsGroupProperty = RegisterProperty(nameof(SettingsGroup), typeof(PhotoShootingSettingsGroup), null);

        /// <summary>
        /// Without an explicit name, the mapping targets the property of the same name on
        /// SettingsGroup. Renaming either side silently breaks the link.
        /// </summary>
        [ViewModelToModel]
        public PhotoShootingType ShootingType
        {
            get => GetValue<PhotoShootingType>(ShootingTypeProperty);
            set => SetValue(ShootingTypeProperty, value);
        }

        public static readonly PropertyData ShootingTypeProperty = RegisterProperty(nameof(ShootingType), typeof(PhotoShootingType), null);

        /// <summary>
        /// Drives VerticalOptionsVisibility through OnPropertyChanged.
        /// </summary>
        [ViewModelToModel]
        public int PhotosCountY
        {
            get => GetValue<int>(PhotosCountYProperty);
            set => SetValue(PhotosCountYProperty, value);
        }

        public static readonly PropertyData PhotosCountYProperty = RegisterProperty(nameof(PhotosCountY), typeof(int), null);

        [ViewModelToModel]
        public int PhotosCount
        {
            get => GetValue<int>(PhotosCountProperty);
            set => SetValue(PhotosCountProperty, value);
        }

        public static readonly PropertyData PhotosCountProperty = RegisterProperty(nameof(PhotosCount), typeof(int), null);

        [ViewModelToModel]
        public int FirstPhotoPositionDegrees
        {
            get => GetValue<int>(FirstPhotoPositionDegreesProperty);
            set => SetValue(FirstPhotoPositionDegreesProperty, value);
        }

        public static readonly PropertyData FirstPhotoPositionDegreesProperty = RegisterProperty(nameof(FirstPhotoPositionDegrees), typeof(int), null);

        [ViewModelToModel]
        public int LastPhotoPositionDegrees
        {
            get => GetValue<int>(LastPhotoPositionDegreesProperty);
            set => SetValue(LastPhotoPositionDegreesProperty, value);
        }

        public static readonly PropertyData LastPhotoPositionDegreesProperty = RegisterProperty(nameof(LastPhotoPositionDegrees), typeof(int), null);

        [ViewModelToModel]
        public int LowCranePositionDegrees
        {
            get => GetValue<int>(LowCranePositionDegreesProperty);
            set => SetValue(LowCranePositionDegreesProperty, value);
        }

        public static readonly PropertyData LowCranePositionDegreesProperty = RegisterProperty(nameof(LowCranePositionDegrees), typeof(int), null);

        [ViewModelToModel]
        public int HighCranePositionDegrees
        {
            get => GetValue<int>(HighCranePositionDegreesProperty);
            set => SetValue(HighCranePositionDegreesProperty, value);
        }

        public static readonly PropertyData HighCranePositionDegreesProperty = RegisterProperty(nameof(HighCranePositionDegrees), typeof(int), null);

        [ViewModelToModel]
        public PhotoSetImageRotation ImageRotation
        {
            get => GetValue<PhotoSetImageRotation>(ImageRotationProperty);
            set => SetValue(ImageRotationProperty, value);
        }

        public static readonly PropertyData ImageRotationProperty = RegisterProperty(nameof(ImageRotation), typeof(PhotoSetImageRotation), null);

        [ViewModelToModel]
        public PhotoShootingRowStartStrategy RowStartStrategy
        {
            get => GetValue<PhotoShootingRowStartStrategy>(RowStartStrategyProperty);
            set => SetValue(RowStartStrategyProperty, value);
        }

        public static readonly PropertyData RowStartStrategyProperty = RegisterProperty(nameof(RowStartStrategy), typeof(PhotoShootingRowStartStrategy), null);

        [ViewModelToModel]
        public bool FlipVertically
        {
            get => GetValue<bool>(FlipVerticallyProperty);
            set => SetValue(FlipVerticallyProperty, value);
        }

        public static readonly PropertyData FlipVerticallyProperty = RegisterProperty(nameof(FlipVertically), typeof(bool), null);

        [ViewModelToModel]
        public bool UnlockAfterPhotoShooting
        {
            get => GetValue<bool>(UnlockAfterPhotoShootingProperty);
            set => SetValue(UnlockAfterPhotoShootingProperty, value);
        }

        public static readonly PropertyData UnlockAfterPhotoShootingProperty = RegisterProperty(nameof(UnlockAfterPhotoShooting), typeof(bool), null);

        [ViewModelToModel]
        public bool ReturnCraneToStart
        {
            get => GetValue<bool>(ReturnCraneToStartProperty);
            set => SetValue(ReturnCraneToStartProperty, value);
        }

        public static readonly PropertyData ReturnCraneToStartProperty = RegisterProperty(nameof(ReturnCraneToStart), typeof(bool), null);

        [ViewModelToModel]
        public bool ReverseRotation
        {
            get => GetValue<bool>(ReverseRotationProperty);
            set => SetValue(ReverseRotationProperty, value);
        }

        public static readonly PropertyData ReverseRotationProperty = RegisterProperty(nameof(ReverseRotation), typeof(bool), null);

        /// <summary>
        /// This and the following TimeSpan properties hold their durations as TimeSpan values on
        /// the model, with no conversion here.
        /// </summary>
        [ViewModelToModel]
        public TimeSpan DelayBeforeTakingPhoto
        {
            get => GetValue<TimeSpan>(DelayBeforeTakingPhotoProperty);
            set => SetValue(DelayBeforeTakingPhotoProperty, value);
        }

        public static readonly PropertyData DelayBeforeTakingPhotoProperty = RegisterProperty(nameof(DelayBeforeTakingPhoto), typeof(TimeSpan), null);

        [ViewModelToModel]
        public TimeSpan DelayAfterTakingPhoto
        {
            get => GetValue<TimeSpan>(DelayAfterTakingPhotoProperty);
            set => SetValue(DelayAfterTakingPhotoProperty, value);
        }

        public static readonly PropertyData DelayAfterTakingPhotoProperty = RegisterProperty(nameof(DelayAfterTakingPhoto), typeof(TimeSpan), null);

        [ViewModelToModel]
        public TimeSpan DelayBetweenCameras
        {
            get => GetValue<TimeSpan>(DelayBetweenCamerasProperty);
            set => SetValue(DelayBetweenCamerasProperty, value);
        }

        public static readonly PropertyData DelayBetweenCamerasProperty = RegisterProperty(nameof(DelayBetweenCameras), typeof(TimeSpan), null);

        [ViewModelToModel]
        public TimeSpan DelayBeforeCraneLift
        {
            get => GetValue<TimeSpan>(DelayBeforeCraneLiftProperty);
            set => SetValue(DelayBeforeCraneLiftProperty, value);
        }

        public static readonly PropertyData DelayBeforeCraneLiftProperty = RegisterProperty(nameof(DelayBeforeCraneLift), typeof(TimeSpan), null);

        [ViewModelToModel]
        public TimeSpan DelayAfterCraneLift
        {
            get => GetValue<TimeSpan>(DelayAfterCraneLiftProperty);
            set => SetValue(DelayAfterCraneLiftProperty, value);
        }

        public static readonly PropertyData DelayAfterCraneLiftProperty = RegisterProperty(nameof(DelayAfterCraneLift), typeof(TimeSpan), null);

        [ViewModelToModel]
        public int VideoAccelerationOffset
        {
            get => GetValue<int>(VideoAccelerationOffsetProperty);
            set => SetValue(VideoAccelerationOffsetProperty, value);
        }

        public static readonly PropertyData VideoAccelerationOffsetProperty = RegisterProperty(nameof(VideoAccelerationOffset), typeof(int), null);

        [ViewModelToModel]
        public double VideoStartCompensationAngle
        {
            get => GetValue<double>(VideoStartCompensationAngleProperty);
            set => SetValue(VideoStartCompensationAngleProperty, value);
        }

        public static readonly PropertyData VideoStartCompensationAngleProperty = RegisterProperty(nameof(VideoStartCompensationAngle), typeof(double), null);

        [ViewModelToModel]
        public double VideoEndCompensationAngle
        {
            get => GetValue<double>(VideoEndCompensationAngleProperty);
            set => SetValue(VideoEndCompensationAngleProperty, value);
        }

        public static readonly PropertyData VideoEndCompensationAngleProperty = RegisterProperty(nameof(VideoEndCompensationAngle), typeof(double), null);

        /// <summary>
        /// A change here is also seen through OnModelPropertyChanged, which invalidates commands.
        /// </summary>
        [ViewModelToModel]
        public bool AppendSinglePhotos
        {
            get => GetValue<bool>(AppendSinglePhotosProperty);
            set => SetValue(AppendSinglePhotosProperty, value);
        }

        public static readonly PropertyData AppendSinglePhotosProperty = RegisterProperty(nameof(AppendSinglePhotos), typeof(bool), null);

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            // The base call runs first so Catel's own handling, including the model mapping, is
            // finished before the derived notifications are raised.
            base.OnPropertyChanged(e);

            // Computed Visibility properties get no automatic notification. Each input they read
            // must raise them here, and any new computed property needs a matching entry.
            if (e.PropertyName == nameof(ShootingType))
            {
                // All three ShootingType-based visibilities are raised together, because one
                // switch can flip several of them.
                RaisePropertyChanged(nameof(StandardOnlyOptionsVisibility));
                RaisePropertyChanged(nameof(VideoOnlyOptionsVisibility));
                RaisePropertyChanged(nameof(StandardAndContinuousOnlyOptionsVisibility));
            }

            if (e.PropertyName == nameof(PhotosCountY))
            {
                RaisePropertyChanged(nameof(VerticalOptionsVisibility));
            }
        }

        /// <summary>
        /// Awaiting base.CloseAsync first keeps the sync alive until Catel has finished its own
        /// close handling.
        /// </summary>
        protected override async Task CloseAsync()
        {
            await base.CloseAsync();

            // Without this, the project would keep a reference to the closed view model and keep
            // writing ProductCode into it.
            _project.PropertyChanged -= OnProjectPropertyChanged;
        }

        private void OnProjectPropertyChanged(object sender, PCS.PropertyChangedEventArgs e)
        {
            // Copies on any project property change. Catel's SetValue ignores an equal value, so
            // the write-back callback runs only when the code really differs. That is what stops
            // the two handlers from bouncing the value back and forth.
            ProductCode = _project.ProductCode;
        }

        private void OnProductCodeChanged()
        {
            // If the project raises PropertyChanged for this assignment, OnProjectPropertyChanged
            // copies the same value back. Since the value is unchanged, nothing further happens.
            _project.ProductCode = ProductCode;
        }
    }
}
