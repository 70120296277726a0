/*
 * Contract for applying filters to the active project, popping one or clearing them all, and
 * tracking the filter editor through two events and a flag. The generic overload's new()
 * constraint lets an instance be created from the filter type alone.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

namespace Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces
{
    public interface IImageProcessingService
    {
        event TypedEventHandler<FilterBase> FilterEditingStarted;

        event TypedEventHandler<IImageProcessingService, bool> FilterCloseRequested;

        bool IsFilterEditorOpened { get; }

        Task ApplyFilterToActiveProject<TFilter>()
            where TFilter : FilterBase, new();

        Task ApplyFilterToActiveProject(FilterBase filter);

        Task PopFilterFromActiveProject();

        Task ClearFiltersListFromActiveProject();

        void SignalFilterEditorFinished(bool success);

        void RequestFilterClosing(bool shouldApply);
    }
}
