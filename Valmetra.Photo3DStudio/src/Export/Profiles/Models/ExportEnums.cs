/*
 * Choices offered by the export profiles. Each value is shown under the text given by its
 * LocalizedEnum attribute, and the declaration order sets the underlying numbers.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    /// <summary>
    /// Image file format of an export.
    /// </summary>
    public enum ImageExportFormat
    {
        [LocalizedEnum("JPEG")]
        Jpg,
        [LocalizedEnum("PNG")]
        Png,
        [LocalizedEnum("WebP")]
        WebP,
    }

    /// <summary>
    /// Container and codec; the part before the underscore is the file extension.
    /// </summary>
    public enum ExportVideoFormat
    {
        [LocalizedEnum("MP4 (H.264)")]
        MP4_H264,
        [LocalizedEnum("MP4 (H.265)")]
        MP4_H265,
        [LocalizedEnum("WebM (VP8)")]
        WEBM_VP8,
        [LocalizedEnum("WebM (VP9)")]
        WEBM_VP9,
        [LocalizedEnum("GIF")]
        GIF_GIF,
    }

    /// <summary>
    /// Create puts the output into a subfolder named after the image under the root directory.
    /// DontCreate writes into the root directory itself, as in
    /// ExportHtmlPlayerBackgroundProcess.GetTargetDirectory.
    /// </summary>
    public enum SubdirectoryCreationOption
    {
        [LocalizedEnum("Create subdirectory")]
        Create,
        [LocalizedEnum("Don't create subdirectory")]
        DontCreate,
    }

    public enum OriginalImagesRawExportStrategy
    {
        [LocalizedEnum("RAW and JPEG")]
        Both,
        [LocalizedEnum("Convert to JPEG")]
        ConvertToJpeg,
        [LocalizedEnum("Prefer JPEG")]
        PreferJpeg,
        [LocalizedEnum("Prefer RAW")]
        PreferRaw,
    }

    public enum ExportNameConflictHandlingStrategy
    {
        [LocalizedEnum("Ask confirmation")]
        AskConfirmation,
        [LocalizedEnum("Overwrite")]
        Overwrite,
    }

    /// <summary>
    /// Whether the atlas frames are laid out in one row or in several.
    /// </summary>
    public enum AtlasLayout
    {
        [LocalizedEnum("Single row")]
        SingleRow,
        [LocalizedEnum("Multiple rows")]
        Multirow,
    }
}
