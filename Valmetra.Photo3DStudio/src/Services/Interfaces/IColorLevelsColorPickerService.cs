/*
 * Contract for the colour levels filter's picker: a toggle, the attached filter view model (null
 * allowed), and mouse clicks as relative coordinates.
 */
using Valmetra.Photo3DStudio.ImageProcessing.Filters.ViewModels;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IColorLevelsColorPickerService
    {
        bool IsColorPickerActive { get; set; }

        void SetFilterViewModel(ColorLevelsFilterViewModel? viewModel);

        void ReportMouseClick(double relativeX, double relativeY);
    }
}
