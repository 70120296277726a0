/*
 * Presents a running photo shooting process to the UI. Catel's ViewModelToModel mapping mirrors
 * the model's state, mode flags and progress here. ProcessState is turned into a localized status
 * text and a text brush. Confirm and cancel commands call straight into the model. When
 * ProcessState changes, OnPropertyChanged re-raises both derived properties so their bindings
 * refresh.
 */
namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    using System;
    using System.Windows.Media;
    using Catel.Data;
    using Catel.MVVM;
    using Catel.Services;
    using Valmetra.Photo3DStudio.Core.Models;
    using Valmetra.Photo3DStudio.Localization.ViewModels;

    public class PhotoShootingBackgroundProcessViewModel : LocalizedViewModelBase
    {
        public PhotoShootingBackgroundProcessViewModel(PhotoShootingBackgroundProcess model, ILanguageService languageService)
            : base(languageService)
        {
            Model = model;

            // Whether a shot can be confirmed is decided by the model's CanConfirmShot;
            // CancelProcess is given no condition.
            ConfirmShot = new TaskCommand(model.ConfirmShotAsync, model.CanConfirmShot);
            CancelProcess = new TaskCommand(model.CancelAsync);
        }

        [Model(SupportIEditableObject = false)]
        public PhotoShootingBackgroundProcess Model
        {
            get => GetValue<PhotoShootingBackgroundProcess>(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public static readonly PropertyData ModelProperty = RegisterProperty(nameof(Model), typeof(PhotoShootingBackgroundProcess), null);

        /// <summary>
        /// Mapped from the same-named property of Model. The private setter keeps the view from
        /// writing the state while the mapping still updates it.
        /// </summary>
        [ViewModelToModel]
        public PhotoShootingState ProcessState
        {
            get => GetValue<PhotoShootingState>(ProcessStateProperty);
            private set => SetValue(ProcessStateProperty, value);
        }

        public static readonly PropertyData ProcessStateProperty = RegisterProperty(nameof(ProcessState), typeof(PhotoShootingState), null);

        /// <summary>
        /// Each state is looked up through the language service by its English text. ShootingRow
        /// deliberately shows empty text. Any state not listed throws ArgumentOutOfRangeException,
        /// so a new PhotoShootingState member needs a case here.
        /// </summary>
        public string LocalizedDetailedStatus => ProcessState switch
        {
            PhotoShootingState.Starting => LanguageService.GetString("Starting photo shooting"),
            PhotoShootingState.WaitingForUserInput => LanguageService.GetString("Waiting to continue"),
            PhotoShootingState.StartingShootingFrame => LanguageService.GetString("Shooting frame"),
            PhotoShootingState.Rotating => LanguageService.GetString("Rotating"),
            PhotoShootingState.MovingCraneArm => LanguageService.GetString("Moving arm"),
            PhotoShootingState.WaitingCameraReconnect => LanguageService.GetString("Camera lost, waiting for camera to be reconnected"),
            PhotoShootingState.Cancelling => LanguageService.GetString("Cancelling photo shooting"),
            PhotoShootingState.Finishing => LanguageService.GetString("Finishing"),
            PhotoShootingState.Finished => LanguageService.GetString("Finished"),
            PhotoShootingState.ShootingRow => string.Empty,
            PhotoShootingState.WaitingFinishShootingFrame => LanguageService.GetString("Finishing frame"),
            PhotoShootingState.RotatingBackAfterError => LanguageService.GetString("Rotating back"),
            _ => throw new ArgumentOutOfRangeException(),
        };

        /// <summary>
        /// Only WaitingCameraReconnect is highlighted, in orange; every other state uses white.
        /// </summary>
        public SolidColorBrush DetailedStatusBrush => ProcessState switch
        {
            PhotoShootingState.WaitingCameraReconnect => Brushes.Orange,
            _ => Brushes.White,
        };

        /// <summary>
        /// With a public setter and the mapping's default two-way mode, a change made in the view
        /// is written back to the model.
        /// </summary>
        [ViewModelToModel]
        public bool IsInManualMode
        {
            get => GetValue<bool>(IsInManualModeProperty);
            set => SetValue(IsInManualModeProperty, value);
        }

        public static readonly PropertyData IsInManualModeProperty = RegisterProperty(nameof(IsInManualMode), typeof(bool), null);

        [ViewModelToModel]
        public bool IsInNoRotationMode
        {
            get => GetValue<bool>(IsInNoRotationModeProperty);
            set => SetValue(IsInNoRotationModeProperty, value);
        }

        public static readonly PropertyData IsInNoRotationModeProperty = RegisterProperty(nameof(IsInNoRotationMode), typeof(bool), null);

        /// <summary>
        /// Mirrored from the model; this view model does not scale or limit the value.
        /// </summary>
        [ViewModelToModel]
        public double Progress
        {
            get => GetValue<double>(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public static readonly PropertyData ProgressProperty = RegisterProperty(nameof(Progress), typeof(double), null);

        public TaskCommand ConfirmShot { get; }

        public TaskCommand CancelProcess { get; }

        /// <summary>
        /// Both derived properties depend on ProcessState alone, so each state change triggers a
        /// notification for the status text and for its brush.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName.Equals(nameof(ProcessState)))
            {
                RaisePropertyChanged(nameof(LocalizedDetailedStatus));
            }

            if (e.PropertyName.Equals(nameof(ProcessState)))
            {
                RaisePropertyChanged(nameof(DetailedStatusBrush));
            }
        }
    }
}
