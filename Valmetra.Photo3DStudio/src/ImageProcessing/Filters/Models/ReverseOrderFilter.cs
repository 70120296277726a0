/*
 * Reverses the image order within each row of a photo set without touching pixel data, which is
 * why AffectsImages is false and ProcessFilter does nothing. New ordering ids are written first,
 * then each row's collection is re-sorted on the dispatcher.
 */
using Catel.Collections;
using Catel.IoC;

using FluentAssertions;

using OpenCvSharp;

using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

public class ReverseOrderFilter : FilterBase
{
    public override IEnumerable<MatType> SupportedMatTypes { get; } = new[]
    {
        MatType.CV_8UC3,
    };

    public override bool HasSettings => false;

    public override bool AffectsImages => false;

    public override async ValueTask ProjectWideActionAsync(Project project)
    {
        var photoSet = (PhotoSet)project.ProjectContent;
        // FluentAssertions throws here when the set has no images, stopping the action before
        // anything changes.
        photoSet.ImagesCount.Should().BePositive();

        foreach (var photoSetRow in photoSet.Rows)
        {
            foreach (var photoSetImage in photoSetRow.Images)
            {
                // Mirrors the id within the row: with 5 images, 0 becomes 4, 4 becomes 0 and 2
                // stays 2.
                photoSetImage.OrderingId = photoSetRow.Images.Count - photoSetImage.OrderingId - 1;
            }
        }

        // The re-sort runs through the dispatcher service, with change notifications suspended
        // while each row is sorted.
        await this.GetDependencyResolver().Resolve<Catel.Services.IDispatcherService>().InvokeAsync(() =>
            {
                foreach (var photoSetRow in photoSet.Rows)
                {
                    using (photoSetRow.Images.SuspendChangeNotifications())
                    {
                        photoSetRow.Images.Sort(null);
                    }
                }
            })
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Undo reuses the action because mirroring twice gives n-(n-x-1)-1 = x, the original id.
    /// </summary>
    public override ValueTask UndoAsync(Project project)
    {
        return ProjectWideActionAsync(project);
    }

    protected override void ProcessFilter(Mat src, Mat dst) { }
}
