/*
 * Contract for shared live view display options: grid type and colour, live view effect and image
 * rotation, each settable and reported through INotifyPropertyChanged so bound views can follow
 * changes.
 */
using System.ComponentModel;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface ILiveViewMediatorService : INotifyPropertyChanged
    {
        PreviewGridType SelectedGridType { get; set; }

        PreviewGridColor SelectedGridColor { get; set; }

        LiveViewEffect SelectedLiveViewEffect { get; set; }

        PhotoSetImageRotation Rotation { get; set; }
    }
}
