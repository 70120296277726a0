/*
 * Holds the settings for exporting frames as an image atlas: image format, compression quality,
 * output resolution and atlas layout. As in the other profiles, each value is kept in the
 * inherited property store under its registered PropertyData, and the constructor writes the
 * starting values through the setters.
 */
using Catel.Data;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    public class ImageAtlasExportProfile : ExportProfileBase
    {
        public static readonly PropertyData ImageFormatProperty = RegisterProperty(nameof(ImageFormat), typeof(ImageExportFormat));
        public static readonly PropertyData CompressionQualityProperty = RegisterProperty(nameof(CompressionQuality), typeof(int));
        public static readonly PropertyData ResolutionXProperty = RegisterProperty(nameof(ResolutionX), typeof(int));
        public static readonly PropertyData ResolutionYProperty = RegisterProperty(nameof(ResolutionY), typeof(int));
        public static readonly PropertyData IsCustomResolutionProperty = RegisterProperty(nameof(IsCustomResolution), typeof(bool));
        public static readonly PropertyData LayoutProperty = RegisterProperty(nameof(Layout), typeof(AtlasLayout));

        #region Constructors
        /// <summary>
        /// Layout is not assigned here, so a new profile keeps the registration's default for
        /// AtlasLayout until a caller sets it.
        /// </summary>
        public ImageAtlasExportProfile()
        {
            ImageFormat = ImageExportFormat.WebP;
            // Compression starts at 100, and the resolution starts at 1200 by 800 with
            // IsCustomResolution false.
            CompressionQuality = 100;
            ResolutionX = 1200;
            ResolutionY = 800;
            IsCustomResolution = false;
        }
        #endregion

        #region Properties
        public ImageExportFormat ImageFormat
        {
            get => GetValue<ImageExportFormat>(ImageFormatProperty);
            set => SetValue(ImageFormatProperty, value);
        }

        /// <summary>
        /// The setter stores any int; no range is enforced in this class.
        /// </summary>
        public int CompressionQuality
        {
            get => GetValue<int>(CompressionQualityProperty);
            set => SetValue(CompressionQualityProperty, value);
        }

        public int ResolutionX
        {
            get => GetValue<int>(ResolutionXProperty);
            set => SetValue(ResolutionXProperty, value);
        }

        public int ResolutionY
        {
            get => GetValue<int>(ResolutionYProperty);
            set => SetValue(ResolutionYProperty, value);
        }

        public bool IsCustomResolution
        {
            get => GetValue<bool>(IsCustomResolutionProperty);
            set => SetValue(IsCustomResolutionProperty, value);
        }

        public AtlasLayout Layout
        {
            get => GetValue<AtlasLayout>(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }
        #endregion
    }
}
