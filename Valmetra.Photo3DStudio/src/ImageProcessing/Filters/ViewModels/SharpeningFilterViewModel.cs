/*
 * Exposes a sharpening filter's SharpeningChange for binding, and Catel copies the view-model
 * property to and from the model's property of the same name.
 */
namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.ViewModels
{
    using Catel.MVVM;
    using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

    public class SharpeningFilterViewModel : ViewModelBase
    {
        public SharpeningFilterViewModel(SharpeningFilter model)
        {
            this.Model = model;
        }

        [Model(SupportIEditableObject = false)]
        public SharpeningFilter Model { get; set; }

        [ViewModelToModel(nameof(Model), nameof(SharpeningFilter.SharpeningChange))]
        public double SharpeningChange { get; set; }
    }
}
