/*
 * Links a crop rectangle and aspect-ratio settings to a cropping adorner drawn over the first
 * image of the active project's photo set. The constructor finds the single photo set view, shows
 * the adorner and listens for rectangle changes. Once the adorner has loaded, the last saved
 * values are restored from application configuration. Edits flow both ways: the Left, Top, Width
 * and Height setters push values into the adorner, while adorner changes write the backing fields
 * and raise notifications. Each property change copies the adorner's cropped area into the
 * CropFilter model, and closing stores the final area and settings back into configuration.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Orc.ProjectManagement;
using Catel.Data;
using Catel.MVVM;
using Orchestra.Services;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Views;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.ViewModels
{
    public class CropFilterViewModel : ViewModelBase
    {
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProvider;
        private readonly IRibbonBackstageControlService _backstageControlService;
        /// <summary>
        /// Assigned in the constructor only after RatioH, RatioW and Model are set, so code reached
        /// from those assignments sees it as null; this is why the setters, ratio callbacks and
        /// OnPropertyChanged check it first.
        /// </summary>
        private readonly CroppingAdorner _croppingAdorner;
        private readonly PhotoSetView _photoSetView;

        private int _left;
        private int _top;
        private int _width;
        private int _height;

        public CropFilterViewModel(CropFilter model, IProjectManager projectManager, IViewModelManager viewModelManager,
            Catel.MVVM.Views.IViewManager viewManager, IApplicationConfigurationProviderService applicationConfigurationProvider,
            IRibbonBackstageControlService backstageControlService)
        {
            // A non-zero default keeps the RatioW / RatioH division from dividing by zero; the
            // change callbacks this triggers find no adorner yet and do nothing beyond the
            // notification.
            RatioH = 1;
            RatioW = 1;

            Model = model;

            _applicationConfigurationProvider = applicationConfigurationProvider;
            _backstageControlService = backstageControlService;

            // The casts require ActiveProject to be a Project and ProjectContent a PhotoSet, and
            // each Single throws unless exactly one photo set view model and exactly one view
            // match.
            var project = (Project)projectManager.ActiveProject;
            var photoSetViewModel = viewModelManager.GetViewModelsOfModel(project.ProjectContent)
                .Cast<PhotoSetViewModel>()
                .Single();
            _photoSetView = viewManager.GetViewsOfViewModel(photoSetViewModel)
                .Cast<PhotoSetView>()
                .Single();

            // If Rows is null the null-conditional chain passes null; otherwise the first image of
            // the first row is used, so an empty Rows or an empty first row throws.
            _croppingAdorner = _photoSetView.DisplayCroppingAdorner(
                ((PhotoSet)project.ProjectContent).Rows?[0].Images.First());
            _croppingAdorner.OnCroppingRectangleChanged += OnCroppingRectangleChanged;
            // Restores the rectangle first and then the ratios and the preservation flag, so the
            // aspect constraint is sent to the adorner after the saved rectangle has been applied.
            _croppingAdorner.Loaded += (sender, args) =>
            {
                Left = _applicationConfigurationProvider.Configuration.Filter.CropLeft;
                Top = _applicationConfigurationProvider.Configuration.Filter.CropTop;
                Width = _applicationConfigurationProvider.Configuration.Filter.CropWidth;
                Height = _applicationConfigurationProvider.Configuration.Filter.CropHeight;
                RatioH = _applicationConfigurationProvider.Configuration.Filter.CropRatioH;
                RatioW = _applicationConfigurationProvider.Configuration.Filter.CropRatioW;
                ShouldPreserveAspectRatio =
                    _applicationConfigurationProvider.Configuration.Filter.CropShouldPreserveAspect;
            };
        }

        /// <summary>
        /// Handles the adorner-to-view-model direction by writing the backing fields rather than
        /// the setters, so the values are not sent back through UpdateCropping. Only components
        /// that differ raise a notification; for example, dragging the rectangle from X 10 to X 25
        /// with the same size notifies Left alone.
        /// </summary>
        private void OnCroppingRectangleChanged(Rect croppingRect)
        {
            if (_left != croppingRect.X)
            {
                _left = croppingRect.X;
                RaisePropertyChanged(nameof(Left));
            }

            if (_top != croppingRect.Y)
            {
                _top = croppingRect.Y;
                RaisePropertyChanged(nameof(Top));
            }

            if (_width != croppingRect.Width)
            {
                _width = croppingRect.Width;
                RaisePropertyChanged(nameof(Width));
            }

            if (_height != croppingRect.Height)
            {
                _height = croppingRect.Height;
                RaisePropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Catel-registered property whose change callback sends the flag and the current ratio to
        /// the adorner again.
        /// </summary>
        public static readonly PropertyData ShouldPreserveAspectRatioProperty = RegisterProperty(
            nameof(ShouldPreserveAspectRatio), typeof(bool), null,
            (sender, e) => ((CropFilterViewModel)sender).OnShouldPreserveAspectRatioChanged());

        public bool ShouldPreserveAspectRatio
        {
            get { return GetValue<bool>(ShouldPreserveAspectRatioProperty); }
            set { SetValue(ShouldPreserveAspectRatioProperty, value); }
        }

        public static readonly PropertyData RatioWProperty = RegisterProperty(
            nameof(RatioW), typeof(int), null,
            (sender, e) => ((CropFilterViewModel)sender).OnRatioWChanged());

        public int RatioW
        {
            get { return GetValue<int>(RatioWProperty); }
            set { SetValue(RatioWProperty, value); }
        }

        public static readonly PropertyData RatioHProperty = RegisterProperty(
            nameof(RatioH), typeof(int), null,
            (sender, e) => ((CropFilterViewModel)sender).OnRatioHChanged());

        public int RatioH
        {
            get { return GetValue<int>(RatioHProperty); }
            set { SetValue(RatioHProperty, value); }
        }

        /// <summary>
        /// The early return skips both the adorner update and the notification when the value is
        /// unchanged; Left and Width report a horizontal change, Top and Height a vertical one.
        /// </summary>
        public int Left
        {
            get => _left;
            set
            {
                if (_left == value) return;
                _left = value;
                _croppingAdorner?.UpdateCropping(
                    left: _left,
                    lastAxisChanged: DragAxis.Horizontal);
                RaisePropertyChanged(nameof(Left));
            }
        }

        public int Top
        {
            get => _top;
            set
            {
                if (_top == value) return;
                _top = value;
                _croppingAdorner?.UpdateCropping(
                    top: _top,
                    lastAxisChanged: DragAxis.Vertical);
                RaisePropertyChanged(nameof(Top));
            }
        }

        public int Width
        {
            get => _width;
            set
            {
                if (_width == value) return;
                _width = value;
                _croppingAdorner?.UpdateCropping(
                    width: _width,
                    lastAxisChanged: DragAxis.Horizontal);
                RaisePropertyChanged(nameof(Width));
            }
        }

        public int Height
        {
            get => _height;
            set
            {
                if (_height == value) return;
                _height = value;
                _croppingAdorner?.UpdateCropping(
                    height: _height,
                    lastAxisChanged: DragAxis.Vertical);
                RaisePropertyChanged(nameof(Height));
            }
        }

        public static readonly PropertyData ModelProperty = RegisterProperty(
            nameof(Model), typeof(CropFilter), null);

        [Model(SupportIEditableObject = false)]
        public CropFilter Model
        {
            get { return GetValue<CropFilter>(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Zero is replaced by 1, which re-enters this callback through the setter before the outer
        /// call continues. With RatioW 16 and RatioH 9 the adorner receives 16 / 9 ≈ 1.78; the
        /// double cast prevents integer division, which would give 1.
        /// </summary>
        public void OnRatioWChanged()
        {
            if (RatioW == 0)
                RatioW = 1;
            _croppingAdorner?.SetPreserveAspectRatio(ShouldPreserveAspectRatio, (double) RatioW / RatioH);
        }


        /// <summary>
        /// Mirrors OnRatioWChanged for the height term, so the divisor is never left at zero.
        /// </summary>
        public void OnRatioHChanged()
        {
            if (RatioH == 0)
                RatioH = 1;
            _croppingAdorner?.SetPreserveAspectRatio(ShouldPreserveAspectRatio, (double) RatioW / RatioH);
        }

        private void OnShouldPreserveAspectRatioChanged()
        {
            _croppingAdorner?.SetPreserveAspectRatio(ShouldPreserveAspectRatio, (double) RatioW / RatioH);
        }

        /// <summary>
        /// While this view model is active, opening the backstage hides the adorner; CloseAsync
        /// removes the handler.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            _backstageControlService.IsBackstageOpenChanged += OnIsBackstageOpenChanged;
            await base.InitializeAsync();
        }

        /// <summary>
        /// The final crop is copied into the model before the adorner is hidden and unsubscribed,
        /// so the model holds the area as it was when closed.
        /// </summary>
        protected override async Task CloseAsync()
        {
            _backstageControlService.IsBackstageOpenChanged -= OnIsBackstageOpenChanged;

            var croppedArea = _croppingAdorner.GetCroppedArea();
            Model.CropRectAbsolute = croppedArea.CropRectAbsolute;
            Model.CropRectRelative = croppedArea.CropRectRelative;
            _photoSetView.HideCroppingAdorner();
            _croppingAdorner.OnCroppingRectangleChanged -= OnCroppingRectangleChanged;

            // These configuration values are read back by the Loaded handler the next time this
            // view model is constructed.
            _applicationConfigurationProvider.Configuration.Filter.CropLeft = Left;
            _applicationConfigurationProvider.Configuration.Filter.CropTop = Top;
            _applicationConfigurationProvider.Configuration.Filter.CropHeight = Height;
            _applicationConfigurationProvider.Configuration.Filter.CropWidth = Width;
            _applicationConfigurationProvider.Configuration.Filter.CropRatioH = RatioH;
            _applicationConfigurationProvider.Configuration.Filter.CropRatioW = RatioW;
            _applicationConfigurationProvider.Configuration.Filter.CropShouldPreserveAspect = ShouldPreserveAspectRatio;
            _applicationConfigurationProvider.SaveChanges();

            await base.CloseAsync();
        }

        /// <summary>
        /// The adorner is visible exactly when the backstage is closed.
        /// </summary>
        private void OnIsBackstageOpenChanged(IRibbonBackstageControlService sender)
        {
            _photoSetView.SetCroppingAdornerVisibility(!sender.IsBackstageOpen);
        }


        /// <summary>
        /// Runs for each change notification on this view model, including those from Left, Top,
        /// Width and Height. It refreshes both model rectangles from the adorner before listeners
        /// are notified; until the adorner exists, the base handler is not called.
        /// </summary>
        protected override void OnPropertyChanged(Catel.Data.AdvancedPropertyChangedEventArgs e)
        {
            if (_croppingAdorner == null)
                return;

            var croppedArea = _croppingAdorner.GetCroppedArea();
            Model.CropRectAbsolute = croppedArea.CropRectAbsolute;
            Model.CropRectRelative = croppedArea.CropRectRelative;

            base.OnPropertyChanged(e);
        }


        /// <summary>
        /// Applies the same values in the same order as the Loaded handler in the constructor:
        /// rectangle first, then ratios and the preservation flag.
        /// </summary>
        private void OnCroppingAdornerLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Left = _applicationConfigurationProvider.Configuration.Filter.CropLeft;
            Top = _applicationConfigurationProvider.Configuration.Filter.CropTop;
            Width = _applicationConfigurationProvider.Configuration.Filter.CropWidth;
            Height = _applicationConfigurationProvider.Configuration.Filter.CropHeight;
            RatioH = _applicationConfigurationProvider.Configuration.Filter.CropRatioH;
            RatioW = _applicationConfigurationProvider.Configuration.Filter.CropRatioW;
            ShouldPreserveAspectRatio = _applicationConfigurationProvider.Configuration.Filter.CropShouldPreserveAspect;
        }
    }
}
