/*
 * Holds the source image size and the chosen export size for the resolution picker. The values are
 * Catel properties, so each change raises a property change notification that the picker view can
 * bind to. The constructor only stores the five values. Nothing in this class ties ResolutionX and
 * ResolutionY to the original size or to IsCustomResolution; the user interface has to keep them
 * consistent.
 */
using Catel.Data;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    /// <summary>
    /// The size of the original (processed) images and the export size chosen from it, or a
    /// custom one.
    /// </summary>
    public class ExportResolutionPicker : ModelBase
    {
        /// <summary>
        /// Each property is registered with Catel by name and type, and read and written through
        /// GetValue and SetValue.
        /// </summary>
        public static readonly PropertyData OriginalImageResolutionXProperty = RegisterProperty(nameof(OriginalImageResolutionX), typeof(int));
        public static readonly PropertyData OriginalImageResolutionYProperty = RegisterProperty(nameof(OriginalImageResolutionY), typeof(int));
        public static readonly PropertyData ResolutionXProperty = RegisterProperty(nameof(ResolutionX), typeof(int));
        public static readonly PropertyData ResolutionYProperty = RegisterProperty(nameof(ResolutionY), typeof(int));
        public static readonly PropertyData IsCustomResolutionProperty = RegisterProperty(nameof(IsCustomResolution), typeof(bool));

        /// <summary>
        /// Stores the values without checks. An original size of 0 makes IsOriginalImagesAvailable
        /// false.
        /// </summary>
        public ExportResolutionPicker(int originalImageResolutionX, int originalImageResolutionY, int resolutionX, int resolutionY, bool isCustomResolution)
        {
            OriginalImageResolutionX = originalImageResolutionX;
            OriginalImageResolutionY = originalImageResolutionY;
            ResolutionX = resolutionX;
            ResolutionY = resolutionY;
            IsCustomResolution = isCustomResolution;
        }

        /// <summary>
        /// False for a photo set without images (zero size): fixed sizes are offered then.
        /// </summary>
        public bool IsOriginalImagesAvailable => OriginalImageResolutionX > 0 && OriginalImageResolutionY > 0;

        public int OriginalImageResolutionX
        {
            get => GetValue<int>(OriginalImageResolutionXProperty);
            set => SetValue(OriginalImageResolutionXProperty, value);
        }

        public int OriginalImageResolutionY
        {
            get => GetValue<int>(OriginalImageResolutionYProperty);
            set => SetValue(OriginalImageResolutionYProperty, value);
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

        /// <summary>
        /// Stored next to the sizes; changing it leaves ResolutionX and ResolutionY as they are.
        /// </summary>
        public bool IsCustomResolution
        {
            get => GetValue<bool>(IsCustomResolutionProperty);
            set => SetValue(IsCustomResolutionProperty, value);
        }
    }
}
