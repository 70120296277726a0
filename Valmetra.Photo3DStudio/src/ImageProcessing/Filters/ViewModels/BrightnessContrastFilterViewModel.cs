/*
 * Binds a brightness/contrast filter model to the UI through Catel. Brightness maps straight to
 * the model. Contrast is driven by a relative slider value that is converted to the model's
 * contrast factor whenever it changes.
 */
namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.ViewModels
{
    using System;
    using Catel;
    using Catel.MVVM;
    using Valmetra.Photo3DStudio.Utility;

    public class BrightnessContrastFilterViewModel : ViewModelBase
    {
        public BrightnessContrastFilterViewModel(Models.BrightnessContrastFilter model)
        {
            this.ContrastChangeRelative = 0.5; // -> 1.0
            this.ContrastChange = 1;
            this.Model = model;
        }

        [Catel.MVVM.Model(SupportIEditableObject = false)]
        public Models.BrightnessContrastFilter Model { get; set; }

        [ViewModelToModel(nameof(Model), nameof(Models.BrightnessContrastFilter.BrightnessChange))]
        public int BrightnessChange { get; set; }

        [ViewModelToModel("")]
        public double ContrastChange { get; set; }

        public double ContrastChangeRelative { get; set; }

        /// <summary>
        /// The curve is quadratic and rounded to two decimals: 0 gives 0.1, 0.5 gives 3.6 * 0.25 +
        /// 0.1 = 1.0, and 1 gives 3.7. Values below the midpoint therefore change the factor
        /// slowly, and values above it change it faster.
        /// </summary>
        private void OnContrastChangeRelativeChanged() => 
            this.ContrastChange = Math.Round(3.6 * this.ContrastChangeRelative * this.ContrastChangeRelative + 0.1, 2);
    }
}
