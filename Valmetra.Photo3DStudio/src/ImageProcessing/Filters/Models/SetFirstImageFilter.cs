/*
 * Rotates every row of a photo set so a chosen image gets ordering id 0, and can rotate back.
 * ProjectWideActionAsync records the id of the current first image (row 0, order 0) in
 * OldFirstImageId before rotating, and UndoAsync needs that stored id. Undo therefore only works
 * on the same instance after the action has run. Both paths end in SetFirst, which rewrites the
 * ordering ids of every row by one shared offset. It then re-sorts each row on the dispatcher.
 */
using Catel.Collections;
using Catel.Data;
using Catel.IoC;

using OpenCvSharp;

using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

public class SetFirstImageFilter : FilterBase
{
    public override IEnumerable<MatType> SupportedMatTypes { get; } = new[]
    {
       MatType.CV_8UC3,
    };

    #region Constructors

    /// <summary>
    /// The dispatcher is passed in here, while the parameterless constructor resolves it from the
    /// dependency resolver and leaves NewFirstImageId unset.
    /// </summary>
    public SetFirstImageFilter(string newFirstImageId, Catel.Services.IDispatcherService dispatcherService)
    {
        _dispatcherService = dispatcherService;
        NewFirstImageId = newFirstImageId;
    }

    public SetFirstImageFilter()
    {
        _dispatcherService = this.GetDependencyResolver().Resolve<Catel.Services.IDispatcherService>();
    }

    #endregion

    public override bool HasSettings => false;

    public override bool AffectsImages => false;

    #region Properties

    /// <summary>
    /// Id of a new first image.
    /// </summary>
    public string? NewFirstImageId
    {
        get => GetValue<string?>(NewFirstImageIdProperty);
        private set => SetValue(NewFirstImageIdProperty, value);
    }

    public static readonly PropertyData NewFirstImageIdProperty = RegisterProperty(nameof(NewFirstImageId), typeof(string), null);

    /// <summary>
    /// Id of former first image. Will be set by <see cref="ProjectWideActionAsync(Project)"/>.
    /// </summary>
    public string? OldFirstImageId
    {
        get => GetValue<string?>(OldFirstImageIdProperty);
        private set => SetValue(OldFirstImageIdProperty, value);
    }

    /// <summary>
    /// Both ids are Catel registered properties, so their values are held by the model base rather
    /// than in fields.
    /// </summary>
    public static readonly PropertyData OldFirstImageIdProperty = RegisterProperty(nameof(OldFirstImageId), typeof(string), null);

    #endregion

    #region Fields
    private readonly Catel.Services.IDispatcherService _dispatcherService;
    #endregion

    public override async ValueTask ProjectWideActionAsync(Project project)
    {
        var photoSet = (PhotoSet)project.ProjectContent;

        // First throws if no image sits at row 0, order 0, so nothing is recorded or rotated in
        // that case.
        var oldFirstImage = photoSet.Images.First(i => i.OrderingId == 0 && i.RowOrderingId == 0);
        OldFirstImageId = oldFirstImage.Id;

        var newFirstImage = photoSet.Images.First(i => i.Id == NewFirstImageId);

        await SetFirst(newFirstImage).ConfigureAwait(false);
    }

    /// <summary>
    /// Rotating the recorded old first image back to id 0 restores the previous order, since every
    /// row shifts by the same offset.
    /// </summary>
    public override async ValueTask UndoAsync(Project project)
    {
        var photoSet = (PhotoSet)project.ProjectContent;

        var oldFirstImage = photoSet.Images.First(i => i.Id == OldFirstImageId);

        await SetFirst(oldFirstImage).ConfigureAwait(false);
    }

    protected override void ProcessFilter(Mat src, Mat dst) { }

    private async ValueTask SetFirst(PhotoSetImage newFirstImage)
    {
        var photoSet = newFirstImage.PhotoSet;

        // Rotation by offset modulo the column count: with 8 columns and the new first at 3,
        // offset is 5, so 3 becomes 0, 2 becomes 7 and 7 becomes 4.
        var offset = photoSet.ColsCount - newFirstImage.OrderingId;

        photoSet.Rows.ForEach(row =>
        {
            row.Images.ForEach(image =>
            {
                image.OrderingId = (image.OrderingId + offset) % photoSet.ColsCount;
            });
        });

        // Collections are re-sorted on the dispatcher after all ids change, with notifications
        // suspended per row during the sort.
        await _dispatcherService.InvokeAsync(() =>
        {
            foreach (var photoSetRow in photoSet.Rows)
            {
                using (photoSetRow.Images.SuspendChangeNotifications())
                {
                    photoSetRow.Images.Sort(null);
                }
            }
        }).ConfigureAwait(false);
    }
}
