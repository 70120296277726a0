/*
 * Forwards clicks on the image, given as relative coordinates, to the color levels filter view
 * model that is registered; with none set, clicks are ignored. ReportMouseClick does not check
 * IsColorPickerActive.
 */
using Valmetra.Photo3DStudio.ImageProcessing.Filters.ViewModels;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Services
{
    public class ColorLevelsColorPickerService : IColorLevelsColorPickerService
    {
        private ColorLevelsFilterViewModel? _viewModel;
        public bool IsColorPickerActive { get; set; }

        public void SetFilterViewModel(ColorLevelsFilterViewModel? viewModel)
        {
            _viewModel = viewModel;
        }

        public void ReportMouseClick(double relativeX, double relativeY)
        {
            _viewModel?.PickPixel(relativeX, relativeY);
        }
    }
}
