using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using Catel.Reflection;
using OneOf;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.ImageProcessing.ViewModels;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Orchestra;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels
{
    public class PhotoSetViewModel : ViewModelBase
    {
        private sealed class UninitializedState
        {
        
        }
    
        private sealed class InitializedState : ObservableObject
        {
            private int _selectedImageIndex;
            private int _selectedRowIndex;
            private double _virtualPositionX;
            private double _virtualPositionY;
            private bool _isPlaying;
        
            public int SelectedImageIndex
            {
                get => _selectedImageIndex;
                private set
                {
                    _selectedImageIndex = value;
                    RaisePropertyChanged(nameof(SelectedImageIndex));
                }
            }
        
            public int SelectedRowIndex
            {
                get => _selectedRowIndex;
                private set
                {
                    _selectedRowIndex = value;
                    RaisePropertyChanged(nameof(SelectedRowIndex));
                }
            }
        
            public double VirtualPositionX
            {
                get => _virtualPositionX;
                private set
                {
                    _virtualPositionX = value;
                    RaisePropertyChanged(nameof(VirtualPositionX));
                }
            }
        
            public double VirtualPositionY
            {
                get => _virtualPositionY;
                private set
                {
                    _virtualPositionY = value;
                    RaisePropertyChanged(nameof(VirtualPositionY));
                }
            }
    
            public bool IsPlaying
            {
                get => _isPlaying;
                set
                {
                    _isPlaying = value;
                    RaisePropertyChanged(nameof(IsPlaying));
                }
            }

            public void ChangeVirtualPositionAndUpdateSelectedImageIndex(double newVirtualPositionX, int colsCount, double newVirtualPositionY, int rowsCount)
            {
                VirtualPositionX = newVirtualPositionX;
                VirtualPositionY = newVirtualPositionY;
                SelectedImageIndex = Convert.ToInt32(newVirtualPositionX * colsCount) % Math.Max(colsCount, 1);
                SelectedRowIndex = Convert.ToInt32(newVirtualPositionY * rowsCount) % Math.Max(rowsCount, 1);
            }

            public void ChangeSelectedImageIndexAndUpdateVirtualPositionX(int newSelectedImageIndex, int rowImagesCount)
            {
                SelectedImageIndex = newSelectedImageIndex;
                VirtualPositionX = (double)newSelectedImageIndex / rowImagesCount;
            }
        
            public void ChangeSelectedRowIndexAndUpdateVirtualPositionY(int newSelectedRowIndex, int newSelectedImageIndex, int rowsCount)
            {
                SelectedRowIndex = newSelectedRowIndex;
                SelectedImageIndex = newSelectedImageIndex;
                VirtualPositionY = (double)newSelectedRowIndex / rowsCount;
            }
        }

        private DynamicPreviewUpdater _dynamicPreviewUpdater;
        
        private static readonly TimeSpan FullTurnPlayDurationMinimum;
        private static readonly TimeSpan FullTurnPlayDurationMaximum;

        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
        private readonly ILanguageServiceExtended _languageService;
        private readonly IPhotoSetPreviewManagerService _photoSetPreviewManagerService;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
        private readonly DispatcherTimer _timer;
        private readonly IBackgroundProcessManagerService _backgroundProcessManagerService;
        private readonly ILiveViewMediatorService _liveViewMediatorService;
        private readonly ICommandManager _commandManager;
        
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        private static System.EventHandler<AdvancedPropertyChangedEventArgs> GridTypePropertyChangedEventHandler;
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        public static readonly PropertyData GridTypeProperty;
        public PreviewGridType GridType
        {
            get { return GetValue<PreviewGridType>(PhotoSetViewModel.GridTypeProperty); }
            set { SetValue(PhotoSetViewModel.GridTypeProperty, value, true); }
        }
    
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        private static System.EventHandler<AdvancedPropertyChangedEventArgs> GridColorPropertyChangedEventHandler;
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        public static readonly PropertyData GridColorProperty;
        public PreviewGridColor GridColor
        {
            get { return GetValue<PreviewGridColor>(PhotoSetViewModel.GridColorProperty); }
            set { SetValue(PhotoSetViewModel.GridColorProperty, value, true); }
        }
        public Visibility GridColorSelectorVisibility => VisibilityHelper.GetNegateVisibility(GridType == PreviewGridType.None);
    
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        private static System.EventHandler<AdvancedPropertyChangedEventArgs> IsShowingOverexposurePropertyChangedEventHandler;
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        public static readonly PropertyData IsShowingOverexposureProperty;
        public bool IsShowingOverexposure
        {
            get { return GetValue<bool>(PhotoSetViewModel.IsShowingOverexposureProperty); }
            set { SetValue(PhotoSetViewModel.IsShowingOverexposureProperty, value, true); }
        }

        private void OnIsShowingOverexposureChanged()
        {
            if (IsShowingOverexposure)
            {
                _liveViewMediatorService.SelectedLiveViewEffect = LiveViewEffect.Overexposure;

                Scalar targetColor = Scalar.Red;
                _dynamicPreviewUpdater?.Dispose();
                _dynamicPreviewUpdater = new DynamicPreviewUpdater(new OverexposureFilter(255, targetColor.ToVec3b()), this, _photoSetPreviewManagerService, _photoSetContentManagerService);
                _dynamicPreviewUpdater.UpdateLivePreview();
            }
            else
            {
                if (_liveViewMediatorService.SelectedLiveViewEffect == LiveViewEffect.Overexposure)
                {
                    _liveViewMediatorService.SelectedLiveViewEffect = LiveViewEffect.None;
                }

                _dynamicPreviewUpdater?.Dispose();
                _photoSetPreviewManagerService.ClearPreviewOverride();
            }
        }
        
        private void OnGridTypeChanged()
        {
            _liveViewMediatorService.SelectedGridType = GridType;
            
            _applicationConfigurationProviderService.Configuration.Preview.GridType = GridType;
            _applicationConfigurationProviderService.SaveChanges();
        }

        private void OnGridColorChanged()
        {
            _liveViewMediatorService.SelectedGridColor = GridColor;
            
            _applicationConfigurationProviderService.Configuration.Preview.GridColor = GridColor;
            _applicationConfigurationProviderService.SaveChanges();
        }

        private OneOf<UninitializedState, InitializedState> _logicState = new UninitializedState();
        
        public PhotoSetViewModel(PhotoSet photoSet, 
            IApplicationConfigurationProviderService applicationConfigurationProviderService, 
            ILanguageServiceExtended languageService,
            IPhotoSetPreviewManagerService photoSetPreviewManagerService,
            IPhotoSetContentManagerService photoSetContentManagerService,
            IBackgroundProcessManagerService backgroundProcessManagerService,
            ILiveViewMediatorService liveViewMediatorService,
            ICommandManager commandManager)
            : base(false)
        {
            PhotoSet = photoSet;
            
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _languageService = languageService;
            _photoSetPreviewManagerService = photoSetPreviewManagerService;
            _photoSetContentManagerService = photoSetContentManagerService;
            _backgroundProcessManagerService = backgroundProcessManagerService;
            _liveViewMediatorService = liveViewMediatorService;
            _commandManager = commandManager;

            _timer = new DispatcherTimer();
            _timer.Tick += (sender, args) => { SelectNextFrameInternal(); };

            _languageService.LanguageUpdated += OnLanguageUpdated;

            SelectFirstFrame = new Command(OnSelectFirstFrameExecute, () => LogicState.IsT1);
            SelectLastFrame = new Command(OnSelectLastFrameExecute, () => LogicState.IsT1);
            SelectNextFrame = new Command(OnSelectNextFrameExecute, () => LogicState.IsT1);
            SelectPreviousFrame = new Command(OnSelectPreviousFrameExecute, () => LogicState.IsT1);
            SelectUpperRow = new Command(OnSelectUpperRowExecute, () => LogicState.IsT1);
            SelectLowerRow = new Command(OnSelectLowerRowExecute, () => LogicState.IsT1);
            Play = new Command(OnPlayExecute, OnPlayCanExecute);
            Pause = new Command(OnPauseExecute, OnPauseCanExecute);
            
            GridType = _applicationConfigurationProviderService.Configuration.Preview.GridType;
            GridColor = _applicationConfigurationProviderService.Configuration.Preview.GridColor;
        }

        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        public static readonly PropertyData PhotoSetProperty;

        [Model(SupportIEditableObject = false)]
        public PhotoSet PhotoSet
        {
            get => GetValue<PhotoSet>(PhotoSetViewModel.PhotoSetProperty);
            private set => SetValue(PhotoSetViewModel.PhotoSetProperty, value, true);
        }
        
        public int SelectedRowIndex => LogicState.Match(_ => -1, state => state.SelectedRowIndex);

        public int SelectedImageIndex => LogicState.Match(_ => -1, state => state.SelectedImageIndex);
        
        public FastObservableCollection<PhotoSetImage> SelectedRow => LogicState.Match<FastObservableCollection<PhotoSetImage>>(_ => null, state => PhotoSet.Rows[state.SelectedRowIndex].Images);

        public PhotoSetImage SelectedImage => LogicState.Match<PhotoSetImage>(_ => null, state =>
        {
            if (state.SelectedRowIndex >= PhotoSet.Rows.Count)
            {
                return null;
            }

            if (state.SelectedImageIndex >= PhotoSet.Rows[state.SelectedRowIndex].Images.Count)
            {
                return null;
            }

            return PhotoSet.Rows[state.SelectedRowIndex].Images[state.SelectedImageIndex];
        });

        public string LocalizedFrameNumberString => LogicState.Match(_ => string.Empty, state => _languageService.CurrentCatalog.GetString("Frame {0}/{1}", state.SelectedImageIndex + 1, SelectedRow.Count));

        public string LocalizedRowNumberString => LogicState.Match(_ => string.Empty, state => _languageService.CurrentCatalog.GetString("Row {0}/{1}", state.SelectedRowIndex + 1, PhotoSet.Rows.Count));

        public Command SelectFirstFrame { get; }

        public Command SelectLastFrame { get; }

        public Command SelectNextFrame { get; }

        public Command SelectPreviousFrame { get; }

        public Command SelectLowerRow { get; }
        
        public Command SelectUpperRow { get; }

        public Command Play { get; }
        
        public Command Pause { get; }

        public bool IsPlaying => LogicState.Match(_ => false, state => state.IsPlaying);

        public Visibility PlayerControlsVisibility => VisibilityHelper.GetVisibility(PhotoSet.ImagesCount > 1 && ActivePhotoShootingBackgroundProcess == null, Visibility.Collapsed);

        public Visibility RowsControlVisibility => VisibilityHelper.GetVisibility(PhotoSet.Rows?.Count > 1, Visibility.Collapsed);
        
        public Visibility PreviewEnhancementsControlsVisibility => VisibilityHelper.GetVisibility(SelectedRow?.Count > 0, Visibility.Collapsed);
        
        public Visibility PauseVisibility => VisibilityHelper.GetVisibility(IsPlaying, Visibility.Collapsed);
        
        public Visibility PlayVisibility => VisibilityHelper.GetNegateVisibility(IsPlaying, Visibility.Visible, Visibility.Collapsed);

        public PhotoShootingBackgroundProcess ActivePhotoShootingBackgroundProcess => _backgroundProcessManagerService?.BackgroundProcesses.OfType<PhotoShootingBackgroundProcess>().SingleOrDefault(p => p.PhotoSet == PhotoSet);
        
        public Visibility ThumbnailsViewVisibility => VisibilityHelper.GetVisibility(ActivePhotoShootingBackgroundProcess == null && SelectedRow?.Count > 1, Visibility.Collapsed);

        public Visibility ActivePhotoShootingBackgroundProcessVisibility => VisibilityHelper.GetVisibility(ActivePhotoShootingBackgroundProcess != null, Visibility.Collapsed);
        
        // When dragging this many pixels, the player virtually turns 360 degree.
        private double FullTurnWidth => MathExtensions.Lerp(5_000, 250, _applicationConfigurationProviderService!.Configuration.Preview.MouseSensitivity);

        public void ReportMouseMove(double xDelta, double yDelta)
        {
            LogicState.Switch(_ => { }, state =>
            {
                if (Pause.CanExecute())
                {
                    Pause.Execute();
                }

                var relativeXDelta = -xDelta / FullTurnWidth;
                var relativeYDelta = yDelta / FullTurnWidth;
                var newVirtualPositionX = (state.VirtualPositionX + relativeXDelta) % 1;

                if (newVirtualPositionX < 0)
                {
                    newVirtualPositionX = 1 + newVirtualPositionX;
                }

                var newVirtualPositionY = (state.VirtualPositionY + relativeYDelta) % 1;

                if (newVirtualPositionY < 0)
                {
                    newVirtualPositionY = 1 + newVirtualPositionY;
                }

                state.ChangeVirtualPositionAndUpdateSelectedImageIndex(newVirtualPositionX, SelectedRow.Count, newVirtualPositionY, PhotoSet.Rows.Count);
            });
        }

        public void ChangeSelectedImage(PhotoSetImage selectedImage)
        {
            var newSelectedImageIndex = SelectedRow.IndexOf(selectedImage);
            
            LogicState.Switch(_ => { }, state =>
            {
                state.ChangeSelectedImageIndexAndUpdateVirtualPositionX(newSelectedImageIndex, SelectedRow.Count);
            });
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            PhotoSet.Rows.CollectionChanged += RowsOnCollectionChanged;
            PhotoSet.ImageImported += PhotoSetOnImageImported;
            PhotoSet.ImageRemoved += PhotoSetOnImageRemoved;
            _backgroundProcessManagerService.BackgroundProcesses.CollectionChanged += BackgroundProcessesOnCollectionChanged;
            _liveViewMediatorService.PropertyChanged += LiveViewMediatorServiceOnPropertyChanged;

            GridType = _liveViewMediatorService.SelectedGridType;
            GridColor = _liveViewMediatorService.SelectedGridColor;
            IsShowingOverexposure = _liveViewMediatorService.SelectedLiveViewEffect == LiveViewEffect.Overexposure;
            
            OnModelStateChanged();
            OnIsShowingOverexposureChanged();

            if (SelectFirstFrame.CanExecute())
            {
                SelectFirstFrame.Execute();
            }
        }
        
        protected override Task CloseAsync()
        {
            _timer.Stop();
            _dynamicPreviewUpdater?.Dispose();
            
            PhotoSet.Rows.CollectionChanged -= RowsOnCollectionChanged;
            PhotoSet.ImageImported -= PhotoSetOnImageImported;
            PhotoSet.ImageRemoved -= PhotoSetOnImageRemoved;
            _backgroundProcessManagerService.BackgroundProcesses.CollectionChanged -= BackgroundProcessesOnCollectionChanged;
            _liveViewMediatorService.PropertyChanged -= LiveViewMediatorServiceOnPropertyChanged;
            
            return base.CloseAsync();
        }

        private void LiveViewMediatorServiceOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is ILiveViewMediatorService liveViewMediatorService)
            {
                GridType = liveViewMediatorService.SelectedGridType;
                GridColor = liveViewMediatorService.SelectedGridColor;
                IsShowingOverexposure = liveViewMediatorService.SelectedLiveViewEffect == LiveViewEffect.Overexposure;
            }
        }

        private void OnSelectFirstFrameExecute()
        {
            if (Pause.CanExecute())
            {
                Pause.Execute();
            }
            
            LogicState.AsT1.ChangeSelectedImageIndexAndUpdateVirtualPositionX(0, SelectedRow.Count);
        }

        private void OnSelectLastFrameExecute()
        {
            if (Pause.CanExecute())
            {
                Pause.Execute();
            }
            
            LogicState.Switch(_ => { }, state =>
            {
                state.ChangeSelectedImageIndexAndUpdateVirtualPositionX(SelectedRow.Count - 1, SelectedRow.Count);
            });
        }

        private void OnSelectNextFrameExecute()
        {
            if (Pause.CanExecute())
            {
                Pause.Execute();
            }
            
            SelectNextFrameInternal();
        }

        private void SelectNextFrameInternal()
        {
            LogicState.Switch(_ => { }, state =>
            {
                if (SelectedRow.Count < 2)
                {
                    if (Pause.CanExecute())
                    {
                        Pause.Execute();
                    }
                    else
                    {
                        return;
                    }
                }
                
                state.ChangeSelectedImageIndexAndUpdateVirtualPositionX((state.SelectedImageIndex + 1) % SelectedRow.Count, SelectedRow.Count);
            });
        }

        private void OnSelectPreviousFrameExecute()
        {
            if (Pause.CanExecute())
            {
                Pause.Execute();
            }
            
            var state = LogicState.AsT1;
            
            state.ChangeSelectedImageIndexAndUpdateVirtualPositionX(state.SelectedImageIndex == 0 ? SelectedRow.Count - 1 : state.SelectedImageIndex - 1, SelectedRow.Count);
        }

        private void SelectLastRow()
        {
            var state = _logicState.AsT1;
            
            var lastRowIndex = PhotoSet.Rows.Count - 1;
            var lastRowCount = PhotoSet.Rows[lastRowIndex].Images.Count;
            state.ChangeSelectedRowIndexAndUpdateVirtualPositionY(lastRowIndex, state.SelectedImageIndex < lastRowCount ? state.SelectedImageIndex : lastRowCount - 1, PhotoSet.Rows.Count);
        }

        private void OnSelectUpperRowExecute()
        {
            if (Pause.CanExecute())
            {
                Pause.Execute();
            }

            var state = _logicState.AsT1;

            var newRowIndex = (state.SelectedRowIndex + 1) % PhotoSet.Rows.Count;
            var newRowCount = PhotoSet.Rows[newRowIndex].Images.Count;
            state.ChangeSelectedRowIndexAndUpdateVirtualPositionY(newRowIndex, state.SelectedImageIndex < newRowCount ? state.SelectedImageIndex : newRowCount - 1, PhotoSet.Rows.Count);
        }

        private void OnSelectLowerRowExecute()
        {
            if (Pause.CanExecute())
            {
                Pause.Execute();
            }
            
            var state = LogicState.AsT1;
            
            var newRowIndex = state.SelectedRowIndex == 0 ? PhotoSet.Rows.Count - 1 : state.SelectedRowIndex - 1;
            var newRowCount = PhotoSet.Rows[newRowIndex].Images.Count;
            state.ChangeSelectedRowIndexAndUpdateVirtualPositionY(newRowIndex, state.SelectedImageIndex < newRowCount ? state.SelectedImageIndex : newRowCount - 1, PhotoSet.Rows.Count);
        }

        private void OnPlayExecute()
        {
            var interval = MathExtensions.LerpRounded(FullTurnPlayDurationMaximum.Ticks, FullTurnPlayDurationMinimum.Ticks, _applicationConfigurationProviderService!.Configuration.Preview.PlayerSpeed, MidpointRounding.ToEven);
            _timer.Interval = TimeSpan.FromTicks(interval / SelectedRow.Count);
            _timer.Start();

            LogicState.AsT1.IsPlaying = true;
        }

        private void OnPauseExecute()
        {
            _timer.Stop();
            
            LogicState.AsT1.IsPlaying = false;
        }

        private bool OnPlayCanExecute()
        {
            return _logicState.IsT1 && !IsPlaying;
        }

        private bool OnPauseCanExecute()
        {
            return IsPlaying;
        }

        private void BackgroundProcessesOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ActivePhotoShootingBackgroundProcess));
        }

        private void RowsOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // To prevent exception when an new shooting is pending and the previous shooting is removed.
            if (PhotoSet.Rows.Count == 0)
            {
                OnModelStateChanged();
                return;
            }
            
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                SelectLastRow();
            }
        }

        private void PhotoSetOnImageImported(PhotoSetImage image, bool isReshoot)
        {
            if (Pause.CanExecute())
            {
                Pause.Execute();
            }
            
            OnModelStateChanged();

            if (!isReshoot)
            {
                SelectLastRow();

                if (SelectLastFrame.CanExecute())
                {
                    SelectLastFrame.Execute();
                }
            }

            if (image.PhotoSet.ImagesCount == 1)
            {
                _commandManager.InvalidateCommands();
            }
        }

        private void PhotoSetOnImageRemoved(PhotoSet sender)
        {
            ReportMouseMove(0, 0);
        }

        private void OnLanguageUpdated(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(LocalizedRowNumberString));
            RaisePropertyChanged(nameof(LocalizedFrameNumberString));
        }

        private OneOf<UninitializedState, InitializedState> LogicState
        {
            get => _logicState;
            set
            {
                value.Switch(_ => { }, state => { state.PropertyChanged += StateOnPropertyChanged; });
                _logicState = value;
            }
        }

        private void StateOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LogicState.AsT1.SelectedImageIndex):
                    RaisePropertyChanged(nameof(SelectedImageIndex));
                    RaisePropertyChanged(nameof(SelectedImage));
                    RaisePropertyChanged(nameof(LocalizedFrameNumberString));
                    RaisePropertyChanged(nameof(PlayerControlsVisibility));
                    RaisePropertyChanged(nameof(PreviewEnhancementsControlsVisibility));
                    break;
                case nameof(LogicState.AsT1.SelectedRowIndex):
                    RaisePropertyChanged(nameof(SelectedRow));
                    RaisePropertyChanged(nameof(SelectedImage));
                    RaisePropertyChanged(nameof(LocalizedRowNumberString));
                    RaisePropertyChanged(nameof(LocalizedFrameNumberString));
                    RaisePropertyChanged(nameof(PlayerControlsVisibility));
                    RaisePropertyChanged(nameof(PreviewEnhancementsControlsVisibility));
                    break;
                case nameof(LogicState.AsT1.IsPlaying):
                    RaisePropertyChanged(nameof(IsPlaying));
                    break;
            }
        }

        private void OnModelStateChanged()
        {
            LogicState.Switch(_ =>
            {
                if (PhotoSet.Rows.Count > 0)
                {
                    LogicState = new InitializedState();
                }
            }, _ =>
            {
                if (PhotoSet.Rows.Count == 0)
                {
                    LogicState = new UninitializedState();
                }
            });

            this.RaiseAllPropertiesChanged();
        }

        static PhotoSetViewModel()
        {
            FullTurnPlayDurationMinimum = TimeSpan.FromSeconds(2);
            FullTurnPlayDurationMaximum = TimeSpan.FromSeconds(15);

            GridTypePropertyChangedEventHandler = GridTypePropertyChangedHandler;
            GridTypeProperty = RegisterProperty(nameof(GridType), typeof(PreviewGridType), null, GridTypePropertyChangedEventHandler, true, true);
            GridColorPropertyChangedEventHandler = GridColorPropertyChangedHandler;
            GridColorProperty = RegisterProperty(nameof(GridColor), typeof(PreviewGridColor), null, GridColorPropertyChangedEventHandler, true, true);
            IsShowingOverexposurePropertyChangedEventHandler = IsShowingOverexposurePropertyChangedHandler;
            IsShowingOverexposureProperty = RegisterProperty(nameof(IsShowingOverexposure), typeof(bool), null, IsShowingOverexposurePropertyChangedEventHandler, true, true);
            PhotoSetProperty = RegisterProperty(nameof(PhotoSet), typeof(PhotoSet), null, null, true, true);
        }

        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        private static void GridTypePropertyChangedHandler(object sender, AdvancedPropertyChangedEventArgs e)
        {
            ((PhotoSetViewModel)sender).OnGridTypeChanged();
        }
    
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        private static void GridColorPropertyChangedHandler(object sender, AdvancedPropertyChangedEventArgs e)
        {
            ((PhotoSetViewModel)sender).OnGridColorChanged();
        }
    
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        private static void IsShowingOverexposurePropertyChangedHandler(object sender, AdvancedPropertyChangedEventArgs e)
        {
            ((PhotoSetViewModel)sender).OnIsShowingOverexposureChanged();
        }
    
        [GeneratedCode("Catel.Fody", "4.5.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.GridType)))
            {
                RaisePropertyChanged(nameof(GridColorSelectorVisibility));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.PhotoSet)))
            {
                RaisePropertyChanged(nameof(PlayerControlsVisibility));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.PhotoSet)))
            {
                RaisePropertyChanged(nameof(RowsControlVisibility));
            }
            if (e.PropertyName.Equals(nameof(SelectedRow)))
            {
                RaisePropertyChanged(nameof(PreviewEnhancementsControlsVisibility));
            }
            if (e.PropertyName.Equals(nameof(SelectedRow)))
            {
                RaisePropertyChanged(nameof(ThumbnailsViewVisibility));
            }
            if (e.PropertyName.Equals(nameof(IsPlaying)))
            {
                RaisePropertyChanged(nameof(PauseVisibility));
            }
            if (e.PropertyName.Equals(nameof(IsPlaying)))
            {
                RaisePropertyChanged(nameof(PlayVisibility));
            }
            if (e.PropertyName.Equals(nameof(ActivePhotoShootingBackgroundProcess)))
            {
                RaisePropertyChanged(nameof(PlayerControlsVisibility));
            }
            if (e.PropertyName.Equals(nameof(ActivePhotoShootingBackgroundProcess)))
            {
                RaisePropertyChanged(nameof(ThumbnailsViewVisibility));
            }
            if (e.PropertyName.Equals(nameof(ActivePhotoShootingBackgroundProcess)))
            {
                RaisePropertyChanged(nameof(ActivePhotoShootingBackgroundProcessVisibility));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(SelectedRowIndex));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(SelectedImageIndex));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(SelectedRow));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(SelectedImage));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(LocalizedFrameNumberString));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(LocalizedRowNumberString));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(IsPlaying));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(PreviewEnhancementsControlsVisibility));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(ThumbnailsViewVisibility));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(PauseVisibility));
            }
            if (e.PropertyName.Equals(nameof(PhotoSetViewModel.LogicState)))
            {
                RaisePropertyChanged(nameof(PlayVisibility));
            }
        }
    }
}
