/*
 * Holds the one setting for uploading a photo set to the cloud, the image format, which is stored
 * in the inherited property store and defaults to WebP.
 */
using Catel.Data;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    public class PhotoSetToCloudExportProfile : ExportProfileBase
    {
        public static readonly PropertyData ImageFormatProperty = RegisterProperty(nameof(ImageFormat), typeof(ImageExportFormat));

        #region Constructors
        public PhotoSetToCloudExportProfile()
        {
            ImageFormat = ImageExportFormat.WebP;
        }
        #endregion

        #region Properties
        public ImageExportFormat ImageFormat
        {
            get => GetValue<ImageExportFormat>(ImageFormatProperty);
            set => SetValue(ImageFormatProperty, value);
        }
        #endregion
    }
}
