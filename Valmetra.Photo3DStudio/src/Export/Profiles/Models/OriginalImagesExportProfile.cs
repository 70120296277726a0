/*
 * Holds the settings for exporting the original frame images and builds each exported file name
 * from a DotLiquid template. The profile stores its values in the inherited property store.
 * GetFrameName reads the current FrameNameTemplate and fills it from a template model supplied by
 * the caller.
 */
using Catel.Data;
using DotLiquid;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    public class OriginalImagesExportProfile : ExportProfileBase
    {
        public static readonly PropertyData ShouldCreateSubdirectoryProperty = RegisterProperty(nameof(ShouldCreateSubdirectory), typeof(SubdirectoryCreationOption));
        public static readonly PropertyData FrameNameTemplateProperty = RegisterProperty(nameof(FrameNameTemplate), typeof(string));
        public static readonly PropertyData RawExportStrategyProperty = RegisterProperty(nameof(RawExportStrategy), typeof(OriginalImagesRawExportStrategy));
        public static readonly PropertyData ShouldOpenExportedImagesDirectoryOnCompletionProperty = RegisterProperty(nameof(ShouldOpenExportedImagesDirectoryOnCompletion), typeof(bool));

        #region Constructors
        public OriginalImagesExportProfile()
        {
            // A new profile defaults to creating a subdirectory, using the Both raw strategy and
            // not opening the output folder when the export finishes.
            ShouldCreateSubdirectory = SubdirectoryCreationOption.Create;
            RawExportStrategy = OriginalImagesRawExportStrategy.Both;
            ShouldOpenExportedImagesDirectoryOnCompletion = false;
            // The placeholders refer to FrameNumberX and FrameNumberY, so the model passed to
            // GetFrameName needs properties with those names for them to be filled.
            FrameNameTemplate = "{{ FrameNumberX }}_{{ FrameNumberY }}";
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

        public OriginalImagesRawExportStrategy RawExportStrategy
        {
            get => GetValue<OriginalImagesRawExportStrategy>(RawExportStrategyProperty);
            set => SetValue(RawExportStrategyProperty, value);
        }

        public bool ShouldOpenExportedImagesDirectoryOnCompletion
        {
            get => GetValue<bool>(ShouldOpenExportedImagesDirectoryOnCompletionProperty);
            set => SetValue(ShouldOpenExportedImagesDirectoryOnCompletionProperty, value);
        }
        #endregion

        /// <summary>
        /// The template is parsed again on each call, so an edit to FrameNameTemplate applies to
        /// the next name built. Hash.FromAnonymousObject copies the model's public properties into
        /// a Liquid hash. With the default template, FrameNumberX 3 and FrameNumberY 7 render as
        /// "3_7".
        /// </summary>
        public string GetFrameName(ExportFrameNameTemplateModel templateModel)
        {
            var liquidTemplate = Template.Parse(FrameNameTemplate);
            return liquidTemplate.Render(Hash.FromAnonymousObject(templateModel));
        }
    }
}
