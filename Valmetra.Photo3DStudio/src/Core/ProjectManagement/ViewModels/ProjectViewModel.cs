/*
 * Shows a project next to the live view from active cameras, and keeps the preview settings in
 * step with a shared mediator service. The constructor binds the aggregator's active live-view
 * images into a read-only collection sorted by OrderingId and updated on the dispatcher.
 * InitializeAsync subscribes to mediator property changes and to image additions and removals,
 * then copies the mediator's grid, color, effect and rotation into this view model. Edits to those
 * four properties are pushed back to the mediator by the On...Changed handlers. CloseAsync
 * disposes the subscriptions and detaches the mediator handler, undoing what InitializeAsync set
 * up.
 */
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Catel.Data;
using Catel.MVVM;
using Catel.MVVM.Views;
using Catel.Services;
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Valmetra.Photo3DStudio.CameraControl.Models;
using System.Reactive;
using System.Windows;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;

public class ProjectViewModel : ViewModelBase
{
    #region Fields
    private readonly ILiveViewMediatorService _liveViewMediatorService;
    private readonly ILiveViewAggregatorService _liveViewAggregatorService;
    /// <summary>
    /// Holds the Rx subscriptions so that CloseAsync can end them with one Dispose call. It starts
    /// with the constructor's binding and gains the count-watching subscription in InitializeAsync.
    /// </summary>
    private readonly CompositeDisposable _subscriptions;
    #endregion

    #region Constructors
    public ProjectViewModel(Project project, ILiveViewMediatorService liveViewMediatorService,
        IDispatcherService dispatcherService, ICameraOrderingService cameraOrderingService,
        ILiveViewAggregatorService liveViewAggregatorService)
    {
        Project = project;

        _liveViewMediatorService = liveViewMediatorService;
        _liveViewAggregatorService = liveViewAggregatorService;

        // Connect replays the current items and then streams changes. Sorting and binding run
        // after ObserveOnDispatcher, so the bound collection is changed on the UI thread. The
        // empty Subscribe is what starts the pipeline.
        _subscriptions = new CompositeDisposable(
            _liveViewAggregatorService.ActiveLiveViewImages
                .Connect()
                .ObserveOnDispatcher()
                .Sort(SortExpressionComparer<LiveViewImageInfo>.Ascending(b => b.OrderingId))
                .Bind(out var liveViewImageInfos)
                .Subscribe()
        );

        LiveViewImages = liveViewImageInfos;
    }
    #endregion

    #region Properties

    [Model]
    public Project Project { get; private set; }

    /// <summary>
    /// Gets or sets the grid type property data. 
    /// </summary>
    public PreviewGridType GridType { get; set; }

    /// <summary>
    /// Gets or sets the grid color property data. 
    /// </summary>
    public PreviewGridColor GridColor { get; set; }

    /// <summary>
    /// Gets or sets the live view effect property data. 
    /// </summary>
    public LiveViewEffect LiveViewEffect { get; set; }

    public PhotoSetImageRotation LiveViewRotation { get; set; }

    public ReadOnlyObservableCollection<LiveViewImageInfo> LiveViewImages { get; set; }

    [ViewModelToModel(nameof(Project))]
    public ProjectContentBase ProjectContent { get; set; }

    public Visibility GridColorSelectorVisibility => 
        VisibilityHelper.GetNegateVisibility(GridType == PreviewGridType.None, Visibility.Visible);

    /// <summary>
    /// With a null aggregator, the lifted comparison Count &gt; 0 yields false, and so does Count
    /// == 0 below, so both visibility properties are evaluated with false.
    /// </summary>
    public Visibility LiveViewVisibility => VisibilityHelper.GetVisibility(
        _liveViewAggregatorService?.ActiveLiveViewImages.Count > 0, Visibility.Collapsed, Visibility.Visible);

    public Visibility ProjectContentVisibility => VisibilityHelper.GetVisibility(
        _liveViewAggregatorService?.ActiveLiveViewImages.Count == 0, Visibility.Collapsed, Visibility.Visible);
    #endregion

    #region Methods
    protected override Task InitializeAsync()
    {
        _liveViewMediatorService.PropertyChanged += LiveViewMediatorServiceOnPropertyChanged;

        _subscriptions.Add(_liveViewAggregatorService.ActiveLiveViewImages
            .Connect()
            .Subscribe(change =>
            {
                // Both visibilities depend only on the item count, so changes that neither add nor
                // remove items, such as in-place updates, raise nothing.
                if (change.Adds > 0 || change.Removes > 0)
                {
                    RaisePropertyChanged(nameof(LiveViewVisibility));
                    RaisePropertyChanged(nameof(ProjectContentVisibility));
                }
            }));

        UpdateEffectsSelectionFromMediatorService();

        return base.InitializeAsync();
    }

    protected override Task CloseAsync()
    {
        _subscriptions.Dispose();

        _liveViewMediatorService.PropertyChanged -= LiveViewMediatorServiceOnPropertyChanged;

        return base.CloseAsync();
    }

    /// <summary>
    /// Called through Catel's On&lt;Property&gt;Changed convention. It forwards the user's choice
    /// to the mediator, as do the three handlers below.
    /// </summary>
    private void OnGridTypeChanged()
    {
        _liveViewMediatorService.SelectedGridType = GridType;
    }

    private void OnGridColorChanged()
    {
        _liveViewMediatorService.SelectedGridColor = GridColor;
    }

    private void OnLiveViewEffectChanged()
    {
        _liveViewMediatorService.SelectedLiveViewEffect = LiveViewEffect;
    }

    private void OnLiveViewRotationChanged()
    {
        _liveViewMediatorService.Rotation = LiveViewRotation;
    }


    /// <summary>
    /// Pulls the mediator's selections again only when live view resolves to Visible. Any other
    /// value returns early.
    /// </summary>
    private void OnLiveViewVisibilityChanged()
    {
        if (LiveViewVisibility != Visibility.Visible)
        {
            return;
        }

        UpdateEffectsSelectionFromMediatorService();
    }

    #region MediatorChangedEvents
    private void LiveViewMediatorServiceOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        UpdateEffectsSelectionFromMediatorService();
    }

    /// <summary>
    /// Assigning these properties also runs the change handlers of any whose value actually
    /// changes, and those handlers write the same value back to the mediator.
    /// </summary>
    private void UpdateEffectsSelectionFromMediatorService()
    {
        GridType = _liveViewMediatorService.SelectedGridType;
        GridColor = _liveViewMediatorService.SelectedGridColor;
        LiveViewEffect = _liveViewMediatorService.SelectedLiveViewEffect;
        LiveViewRotation = _liveViewMediatorService.Rotation;
    }
    #endregion
    #endregion
}
