/*
 * Holds the settings for rendering a photo set to video: container format, frame rate, resolution
 * and quality. Values are stored in the inherited property store under their registered
 * PropertyData. The constructor sits after the properties, and it assigns only some of the
 * registered settings.
 */
using Catel.Data;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    public class PhotoSetToVideoExportProfile : ExportProfileBase
    {
        public static readonly PropertyData FormatProperty = RegisterProperty(nameof(Format), typeof(ExportVideoFormat));
        public static readonly PropertyData FramesPerSecondProperty = RegisterProperty(nameof(FramesPerSecond), typeof(int));
        public static readonly PropertyData ResolutionXProperty = RegisterProperty(nameof(ResolutionX), typeof(int));
        public static readonly PropertyData ResolutionYProperty = RegisterProperty(nameof(ResolutionY), typeof(int));
        public static readonly PropertyData IsCustomResolutionProperty = RegisterProperty(nameof(IsCustomResolution), typeof(bool));
        /// <summary>
        /// Quality is registered as a double, unlike the int quality settings in the image
        /// profiles, and defaults to 0.5.
        /// </summary>
        public static readonly PropertyData QualityProperty = RegisterProperty(nameof(Quality), typeof(double));

        public ExportVideoFormat Format
        {
            get => GetValue<ExportVideoFormat>(FormatProperty);
            set => SetValue(FormatProperty, value);
        }
        public int FramesPerSecond
        {
            get { return GetValue<int>(FramesPerSecondProperty); }
            set { SetValue(FramesPerSecondProperty, value); }
        }
        public int ResolutionX
        {
            get { return GetValue<int>(ResolutionXProperty); }
            set { SetValue(ResolutionXProperty, value); }
        }
        public int ResolutionY
        {
            get { return GetValue<int>(ResolutionYProperty); }
            set { SetValue(ResolutionYProperty, value); }
        }
        /// <summary>
        /// The constructor does not assign this flag or Format, so both keep the registration's
        /// defaults on a new profile.
        /// </summary>
        public bool IsCustomResolution
        {
            get { return GetValue<bool>(IsCustomResolutionProperty); }
            set { SetValue(IsCustomResolutionProperty, value); }
        }
        public double Quality
        {
            get { return GetValue<double>(QualityProperty); }
            set { SetValue(QualityProperty, value); }
        }


        /// <summary>
        /// Sets quality 0.5, a 1200 by 800 resolution and 30 frames per second; the order of these
        /// assignments does not matter because each one writes its own entry.
        /// </summary>
        public PhotoSetToVideoExportProfile()
        {
            Quality = 0.5d;
            ResolutionY = 800;
            ResolutionX = 1200;
            FramesPerSecond = 30;
        }
    }
}
