/*
 * Edits a WatermarkFilter's settings through a Catel view model. Path, position, left and top
 * offsets, scale and opacity are mirrored into the model by the ViewModelToModel attributes.
 * Starting values come from the application's filter configuration rather than from the model, and
 * CloseAsync writes the current values back and saves them, so the next instance starts from the
 * last values used. OnPropertyChanged raises change notices for the percentage strings and the
 * offset visibility that derive from those properties.
 */
using Catel.Data;
using Catel.MVVM;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using System.Windows;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.ViewModels
{
    public class WatermarkFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the persisted watermark settings, which are read in the constructor and written
        /// back in CloseAsync.
        /// </summary>
        private readonly IApplicationConfigurationProviderService _appConfigProvider;

        public WatermarkFilterViewModel(WatermarkFilter model, IApplicationConfigurationProviderService appConfigProvider)
        {
            // The model is assigned before the configuration values. Those values are set through
            // mapped properties, so they replace the model's own.
            this.Model = model;
            _appConfigProvider = appConfigProvider;
            this.WatermarkPath = _appConfigProvider.Configuration.Filter.WatermarkPath;
            this.Position = _appConfigProvider.Configuration.Filter.WatermarkPosition;
            this.Left = _appConfigProvider.Configuration.Filter.WatermarkPositionLeft;
            this.Top = _appConfigProvider.Configuration.Filter.WatermarkPositionTop;
            this.Scale = _appConfigProvider.Configuration.Filter.WatermarkScale;
            this.Opacity = _appConfigProvider.Configuration.Filter.WatermarkOpacity;
        }

        /// <summary>
        /// With IEditableObject support turned off, Catel does not wrap the model in
        /// BeginEdit/CancelEdit, so edits go straight into the model.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public WatermarkFilter Model
        {
            get { return GetValue<WatermarkFilter>(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public static readonly PropertyData ModelProperty = RegisterProperty(nameof(Model), typeof(WatermarkFilter));

        [ViewModelToModel]
        public string WatermarkPath
        {
            get { return GetValue<string>(WatermarkPathProperty); }
            set { SetValue(WatermarkPathProperty, value); }
        }

        public static readonly PropertyData WatermarkPathProperty = RegisterProperty(nameof(WatermarkPath), typeof(string));

        [ViewModelToModel]
        public WatermarkPosition Position
        {
            get { return GetValue<WatermarkPosition>(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public static readonly PropertyData PositionProperty = RegisterProperty(nameof(Position), typeof(WatermarkPosition));

        [ViewModelToModel]
        public double Left
        {
            get { return GetValue<double>(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }

        public static readonly PropertyData LeftProperty = RegisterProperty(nameof(Left), typeof(double));

        [ViewModelToModel]
        public double Top
        {
            get { return GetValue<double>(TopProperty); }
            set { SetValue(TopProperty, value); }
        }

        public static readonly PropertyData TopProperty = RegisterProperty(nameof(Top), typeof(double));

        [ViewModelToModel]
        public double Scale
        {
            get { return GetValue<double>(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public static readonly PropertyData ScaleProperty = RegisterProperty(nameof(Scale), typeof(double));

        [ViewModelToModel]
        public double Opacity
        {
            get { return GetValue<double>(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public static readonly PropertyData OpacityProperty = RegisterProperty(nameof(Opacity), typeof(double));

        /// <summary>
        /// Shows the fraction as a whole percentage. Convert.ToInt32 rounds halves to even, so a
        /// Scale of 0.125 gives 12.5, which becomes "12%".
        /// </summary>
        public string ScaleFormatted => string.Format("{0}%", System.Convert.ToInt32(Scale * 100));

        public string OpacityFormatted => string.Format("{0}%", System.Convert.ToInt32(Opacity * 100));

        public string LeftFormatted => string.Format("{0}%", System.Convert.ToInt32(Left * 100));

        public string TopFormatted => string.Format("{0}%", System.Convert.ToInt32(Top * 100));

        /// <summary>
        /// Depends only on Position, so it must be re-raised whenever Position changes.
        /// </summary>
        public Visibility OffsetVisibility => Utility.VisibilityHelper.GetVisibility(Position == WatermarkPosition.Custom, Visibility.Collapsed, Visibility.Visible);

        /// <summary>
        /// All six values are assigned before the single SaveChanges call, so one save stores them
        /// together. The base close runs only after that.
        /// </summary>
        protected override async Task CloseAsync()
        {
            _appConfigProvider.Configuration.Filter.WatermarkPath = WatermarkPath;
            _appConfigProvider.Configuration.Filter.WatermarkPosition = Position;
            _appConfigProvider.Configuration.Filter.WatermarkPositionLeft = Left;
            _appConfigProvider.Configuration.Filter.WatermarkPositionTop = Top;
            _appConfigProvider.Configuration.Filter.WatermarkScale = Scale;
            _appConfigProvider.Configuration.Filter.WatermarkOpacity = Opacity;
            _appConfigProvider.SaveChanges();
            await base.CloseAsync();
        }

        /// <summary>
        /// Each derived display property depends on exactly one source property. Without these
        /// notices, bound views would keep showing stale percentages or visibility. The base is
        /// called first so Catel's own handling, including the mapping to the model, runs before
        /// the derived notices.
        /// </summary>
        protected override void OnPropertyChanged(Catel.Data.AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName.Equals(PositionProperty.Name))
            {
                RaisePropertyChanged(nameof(OffsetVisibility));
            }
            else if (e.PropertyName.Equals(LeftProperty.Name))
            {
                RaisePropertyChanged(nameof(LeftFormatted));
            }
            else if (e.PropertyName.Equals(TopProperty.Name))
            {
                RaisePropertyChanged(nameof(TopFormatted));
            }
            else if (e.PropertyName.Equals(ScaleProperty.Name))
            {
                RaisePropertyChanged(nameof(ScaleFormatted));
            }
            else if (e.PropertyName.Equals(OpacityProperty.Name))
            {
                RaisePropertyChanged(nameof(OpacityFormatted));
            }
        }
    }
}
