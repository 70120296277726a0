/*
 * Binds a color-levels filter model to the UI, holding per-channel red/green/blue levels plus one
 * shared "value" set of input level, output level and gamma. While in value mode, every change to
 * the shared set is copied into all nine channel properties, which Catel maps to the model.
 * Auto-adjust switches to per-channel mode and lets the model compute levels from the parent
 * editor's preview histograms. A gray-point picker toggles through a shared picker service. Clicks
 * then arrive in PickPixel, which samples the editor's live preview image and passes the color to
 * the model.
 */
namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Services.Interfaces;
    using Valmetra.Photo3DStudio.ImageProcessing.ViewModels;
    using Catel;
    using Catel.Data;
    using Catel.MVVM;
    using Catel.Services;
    using Valmetra.Photo3DStudio.Utility;

    public class ColorLevelsFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept as a field so Reset can restore the same brush instance that construction starts
        /// with.
        /// </summary>
        private readonly SolidColorBrush _defaultGrayBrush = new SolidColorBrush(Colors.Gray);
        private readonly ILanguageService _languageService;
        private readonly IColorLevelsColorPickerService _colorPickerService;
        private readonly FilterEditorViewModel _filterEditorViewModel;

        public ColorLevelsFilterViewModel(Models.ColorLevelsFilter model, ILanguageService languageService,
            IColorLevelsColorPickerService colorPickerService, IViewModelManager viewModelManager)
        {
            this.IsEditingValueLevels = true;
            this.ValueGamma = 1;
            this.ValueOutputLevel = 255;

            this.Model = model;
            this._languageService = languageService;
            this._colorPickerService = colorPickerService;
            // Hands this instance to the picker service, so the service holds a reference to this
            // view model for the picker workflow.
            this._colorPickerService.SetFilterViewModel(this);
            // Looked up once at construction, so PickPixel samples whichever editor instance
            // existed at that moment.
            this._filterEditorViewModel = viewModelManager.GetFirstOrDefaultInstance<FilterEditorViewModel>();
            this.AdjustLevelsAutomatically = new Command(this.OnAdjustLevelsAutomaticallyExecute);
            this.Reset = new Command(this.OnResetExecute);
            this.SetGrayPoint = new Command(this.OnSetGrayPointExecute);
            this.GrayPointColor = this._defaultGrayBrush;
        }

        [Catel.MVVM.Model(SupportIEditableObject = false)]
        public Models.ColorLevelsFilter Model { get; set; }

        public Command AdjustLevelsAutomatically { get; }
        public Command Reset { get; }
        public Command SetGrayPoint { get; }

        [ViewModelToModel("")]
        public int RedInputLevel { get; set; }

        [ViewModelToModel("")]
        public int RedOutputLevel { get; set; }

        [ViewModelToModel("")]
        public double RedGamma { get; set; }

        [ViewModelToModel("")]
        public int GreenInputLevel { get; set; }

        [ViewModelToModel("")]
        public int GreenOutputLevel { get; set; }

        [ViewModelToModel("")]
        public double GreenGamma { get; set; }

        [ViewModelToModel("")]
        public int BlueInputLevel { get; set; }

        [ViewModelToModel("")]
        public int BlueOutputLevel { get; set; }

        [ViewModelToModel("")]
        public double BlueGamma { get; set; }

        /// <summary>
        /// These shared properties have no model mapping; they reach the model only through the
        /// fan-out in OnValueLevelsChanged.
        /// </summary>
        public int ValueInputLevel { get; set; }

        public int ValueOutputLevel { get; set; }

        public double ValueGamma { get; set; }

        public bool IsEditingValueLevels { get; set; }

        public bool IsColorPickerActive { get; set; }

        public SolidColorBrush GrayPointColor { get; set; }

        public Visibility ValueControlsVisibility => this.IsEditingValueLevels.GetVisibility();
        public Visibility RgbControlsVisibility => this.IsEditingValueLevels.GetNegateVisibility();

        public string GrayPointButtonText => this.IsColorPickerActive
            ? this._languageService.GetString("Cancel")
            : this._languageService.GetString("Set gray point");

        /// <summary>
        /// Scales relative coordinates to pixel indices and clamps them to the last row or column.
        /// With width 640 and relativeX 1.0, the column is min(640, 639) = 639. OpenCV's Get takes
        /// the row first. The channels are read as Item2, Item1, Item0 into R, G, B, which matches
        /// a BGR pixel layout.
        /// </summary>
        public void PickPixel(double relativeX, double relativeY)
        {
            var liveMat = this._filterEditorViewModel.CurrentLivePreviewMatSource;
            var pixelX = Math.Min(Convert.ToInt32(liveMat.Width * relativeX), liveMat.Width - 1);
            var pixelY = Math.Min(Convert.ToInt32(liveMat.Height * relativeY), liveMat.Height - 1);
            var color = liveMat.Get<OpenCvSharp.Vec3b>(pixelY, pixelX);
            this.GrayPointColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.Item2, color.Item1, color.Item0));
            this.Model.SetGrayPoint(color.Item2, color.Item1, color.Item0);
        }

        private void OnAdjustLevelsAutomaticallyExecute()
        {
            // Switching to per-channel mode first means the computed channel levels are shown
            // without the value-mode fan-out overwriting them.
            this.IsEditingValueLevels = false;
            var histograms = ((FilterEditorViewModel)this.ParentViewModel).PreviewSourceHistograms;
            this.Model.AdjustLevelsAutomatically(histograms);
        }

        private void OnResetExecute()
        {
            // Restores the shared defaults of 0, 255 and gamma 1. The explicit fan-out call then
            // copies those defaults into every channel.
            this.ValueInputLevel = 0;
            this.ValueOutputLevel = 255;
            this.ValueGamma = 1;
            this.GrayPointColor = this._defaultGrayBrush;
            this.OnValueLevelsChanged();
        }

        private void OnSetGrayPointExecute()
        {
            // Toggles the picker, and the service's flag is kept in step with this view model's.
            this.IsColorPickerActive = !this.IsColorPickerActive;
            this._colorPickerService.IsColorPickerActive = IsColorPickerActive;
        }

        /// <summary>
        /// Each shared value overwrites the matching red, green and blue property, so
        /// channel-specific edits are lost. Leaving the picker on only outside value mode lets it
        /// stay open while channels are edited individually.
        /// </summary>
        private void OnValueLevelsChanged()
        {
            this.RedInputLevel = this.ValueInputLevel;
            this.GreenInputLevel = this.ValueInputLevel;
            this.BlueInputLevel = this.ValueInputLevel;

            this.RedOutputLevel = this.ValueOutputLevel;
            this.GreenOutputLevel = this.ValueOutputLevel;
            this.BlueOutputLevel = this.ValueOutputLevel;

            this.RedGamma = this.ValueGamma;
            this.GreenGamma = this.ValueGamma;
            this.BlueGamma = this.ValueGamma;

            if (this.IsEditingValueLevels)
            {
                this.IsColorPickerActive = false;
            }
        }

        private void OnValueGammaChanged()
        {
            this.OnValueLevelsChanged();
        }

        private void OnValueInputLevelChanged()
        {
            this.OnValueLevelsChanged();
        }

        private void OnValueOutputLevelChanged()
        {
            this.OnValueLevelsChanged();
        }

        /// <summary>
        /// Returning to value mode re-applies the shared values, so per-channel results from
        /// auto-adjust are replaced by the shared set.
        /// </summary>
        private void OnIsEditingValueLevelsChanged()
        {
            if (this.IsEditingValueLevels)
            {
                this.OnValueLevelsChanged();
            }
        }

        /// <summary>
        /// The visibility and button-text properties are computed and have no setters, so their
        /// change notifications are raised here when their source properties change.
        /// </summary>
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName.Equals(nameof(IsEditingValueLevels)))
            {
                RaisePropertyChanged(nameof(ValueControlsVisibility));
            }

            if (e.PropertyName.Equals(nameof(IsEditingValueLevels)))
            {
                RaisePropertyChanged(nameof(RgbControlsVisibility));
            }

            if (e.PropertyName.Equals(nameof(IsColorPickerActive)))
            {
                RaisePropertyChanged(nameof(GrayPointButtonText));
            }
        }
    }
}
