/*
 * Holds the settings for exporting processed frames as image files, including a DotLiquid template
 * that builds each frame's file name. Values live in the inherited property store. The constructor
 * writes the defaults, and GetFrameName renders the current template against a caller-supplied
 * model, the same way the original-images profile does.
 */
using Catel.Data;
using DotLiquid;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    public class ProcessedImagesExportProfile : ExportProfileBase
    {
        public static readonly PropertyData ShouldCreateSubdirectoryProperty = RegisterProperty(nameof(ShouldCreateSubdirectory), typeof(SubdirectoryCreationOption));
        public static readonly PropertyData FrameNameTemplateProperty = RegisterProperty(nameof(FrameNameTemplate), typeof(string));
        public static readonly PropertyData ImageFormatProperty = RegisterProperty(nameof(ImageFormat), typeof(ImageExportFormat));
        public static readonly PropertyData CompressionQualityProperty = RegisterProperty(nameof(CompressionQuality), typeof(int));
        public static readonly PropertyData ResolutionXProperty = RegisterProperty(nameof(ResolutionX), typeof(int));
        public static readonly PropertyData ResolutionYProperty = RegisterProperty(nameof(ResolutionY), typeof(int));
        public static readonly PropertyData IsCustomResolutionProperty = RegisterProperty(nameof(IsCustomResolution), typeof(bool));

        #region Constructors
        /// <summary>
        /// The defaults match the image atlas profile for format, compression and size, and they
        /// match the original-images profile for subdirectory creation and the name template.
        /// </summary>
        public ProcessedImagesExportProfile()
        {
            ShouldCreateSubdirectory = SubdirectoryCreationOption.Create;
            // The placeholders name FrameNumberX and FrameNumberY, so the model given to
            // GetFrameName needs those properties to fill them.
            FrameNameTemplate = "{{ FrameNumberX }}_{{ FrameNumberY }}";
            ImageFormat = ImageExportFormat.WebP;
            CompressionQuality = 100;
            ResolutionX = 1200;
            ResolutionY = 800;
            IsCustomResolution = false;
        }
        #endregion

        #region Properties
        public SubdirectoryCreationOption ShouldCreateSubdirectory
        {
            get => GetValue<SubdirectoryCreationOption>(ShouldCreateSubdirectoryProperty);
            set => SetValue(ShouldCreateSubdirectoryProperty, value);
        }
        public string FrameNameTemplate
        {
            get => GetValue<string>(FrameNameTemplateProperty);
            set => SetValue(FrameNameTemplateProperty, value);
        }

        public ImageExportFormat ImageFormat
        {
            get => GetValue<ImageExportFormat>(ImageFormatProperty);
            set => SetValue(ImageFormatProperty, value);
        }

        /// <summary>
        /// Defaults to 100; this class stores any int and checks no range.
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

        /// <summary>
        /// Defaults to false while ResolutionX and ResolutionY still hold 1200 and 800, so the flag
        /// and the stored size are kept as separate values.
        /// </summary>
        public bool IsCustomResolution
        {
            get => GetValue<bool>(IsCustomResolutionProperty);
            set => SetValue(IsCustomResolutionProperty, value);
        }
        #endregion

        /// <summary>
        /// The template is parsed on every call, so each frame name reflects the current
        /// FrameNameTemplate without caching. The model's public properties become the Liquid
        /// variables. For example, with the default template and frame numbers 12 and 0, the result
        /// is "12_0".
        /// </summary>
        public string GetFrameName(ExportFrameNameTemplateModel templateModel)
        {
            var liquidTemplate = Template.Parse(FrameNameTemplate);
            return liquidTemplate.Render(Hash.FromAnonymousObject(templateModel));
        }
    }
}
