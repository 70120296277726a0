/*
 * Holds a fixed, read-only catalogue of legacy Canon image-quality settings, pairing each SDK
 * ImageQuality value with a display name and the number of image files one capture produces. The
 * table is built once, when the type is first used, and is keyed by ImageQuality, so GetFormat is
 * a dictionary lookup and every caller shares the same instance for a given quality. The
 * constructor is private, so no format object exists outside this table.
 */
using System.Collections.Generic;
using System.Linq;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon
{
    /// <summary>
    /// Wraps one SDK ImageQuality value as a camera property value that the rest of the application
    /// can show and compare through the ICameraImageSetFormat and ICameraPropertyValue interfaces.
    /// </summary>
    public class CanonLegacyCameraImageSetFormat : ICameraImageSetFormat, ICameraPropertyValue
    {
        /// <summary>
        /// Built from the array by ToDictionary on each entry's ImageQuality, so keys must be
        /// distinct: a repeated key would make ToDictionary throw while the type is being
        /// initialized, and the type would then be unusable. The third argument is 1 for a single
        /// RAW, MRAW, SRAW or JPEG setting and 2 for every combined "RAW + JPEG" style setting, so
        /// CRAW_LargeJpeg yields ImagesCount 2 and LargeJpegFine yields 1. Each listed quality maps
        /// to exactly one shared instance.
        /// </summary>
        public static readonly IReadOnlyDictionary<ImageQuality, CanonLegacyCameraImageSetFormat> AllImageSetFormats =
            new[]
            {
                new CanonLegacyCameraImageSetFormat(ImageQuality.LargeJpeg, "LargeJpeg", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.LargeJpegNormal, "LargeJpegNormal", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.LargeJpegFine, "LargeJpegFine", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_LargeJpeg, "RAW + LargeJpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_LargeJpegNormal, "RAW + LargeJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_LargeJpegFine, "RAW + LargeJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_MiddleJpegNormal, "RAW + MiddleJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_MiddleJpegFine, "RAW + MiddleJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_SmallJpeg, "RAW + SmallJpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_SmallJpegNormal, "RAW + SmallJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_SmallJpegFine, "RAW + SmallJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_Middle1Jpeg, "RAW + Middle1Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_Middle2Jpeg, "RAW + Middle2Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_Small1JpegNormal, "RAW + Small1JpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_Small1JpegFine, "RAW + Small1JpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_Small2Jpeg, "RAW + Small2Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRAW_Small3Jpeg, "RAW + Small3Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.CRaw, "RAW", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MiddleJpegNormal, "MiddleJpegNormal", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MiddleJpegFine, "MiddleJpegFine", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_LargeJpeg, "MRAW + LargeJpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_LargeJpegNormal, "MRAW + LargeJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_LargeJpegFine, "MRAW + LargeJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_MiddleJpegNormal, "MRAW + MiddleJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_MiddleJpegFine, "MRAW + MiddleJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_SmallJpeg, "MRAW + SmallJpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_SmallJpegNormal, "MRAW + SmallJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_SmallJpegFine, "MRAW + SmallJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_Middle1Jpeg, "MRAW + Middle1Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_Middle2Jpeg, "MRAW + Middle2Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_Small1JpegNormal, "MRAW + Small1JpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_Small1JpegFine, "MRAW + Small1JpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_Small2Jpeg, "MRAW + Small2Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw_Small3Jpeg, "MRAW + Small3Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.MRaw, "MRAW", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SmallJpeg, "SmallJpeg", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SmallJpegNormal, "SmallJpegNormal", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SmallJpegFine, "SmallJpegFine", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_LargeJpeg, "SRAW + LargeJpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_LargeJpegNormal, "SRAW + LargeJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_LargeJpegFine, "SRAW + LargeJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_MiddleJpegNormal, "SRAW + MiddleJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_MiddleJpegFine, "SRAW + MiddleJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_SmallJpeg, "SRAW + SmallJpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_SmallJpegNormal, "SRAW + SmallJpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_SmallJpegFine, "SRAW + SmallJpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_Middle1Jpeg, "SRAW + Middle1Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_Middle2Jpeg, "SRAW + Middle2Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_Small1JpegNormal, "SRAW + Small1JpegNormal", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_Small1JpegFine, "SRAW + Small1JpegFine", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_Small2Jpeg, "SRAW + Small2Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCAW_Small3Jpeg, "SRAW + Small3Jpeg", 2),
                new CanonLegacyCameraImageSetFormat(ImageQuality.SCaw, "SRAW", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.Middle1Jpeg, "Middle1Jpeg", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.Middle2Jpeg, "Middle2Jpeg", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.Small1JpegNormal, "Small1JpegNormal", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.Small1JpegFine, "Small1JpegFine", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.Small2Jpeg, "Small2Jpeg", 1),
                new CanonLegacyCameraImageSetFormat(ImageQuality.Small3Jpeg, "Small3Jpeg", 1)
            }.ToDictionary(fmt => fmt.ImageQuality);

        /// <summary>
        /// Private so that only the static table above creates instances; the values are stored as
        /// given and never change afterwards.
        /// </summary>
        private CanonLegacyCameraImageSetFormat(ImageQuality imageQuality, string formatName, int imagesCount)
        {
            ImageQuality = imageQuality;
            ValueName = formatName;
            ImagesCount = imagesCount;
        }

        /// <summary>
        /// The SDK value this format stands for and the dictionary key it is stored under.
        /// </summary>
        public ImageQuality ImageQuality { get; }

        /// <summary>
        /// Count of files one shot is expected to produce: 2 for the paired RAW-plus-JPEG settings,
        /// 1 for all others.
        /// </summary>
        public int ImagesCount { get; }
        /// <summary>
        /// Human-readable name from the table, for example "MRAW + SmallJpegFine"; ToString builds
        /// on it.
        /// </summary>
        public string ValueName { get; }

        /// <summary>
        /// Plain indexer lookup, so a quality that is not in the table raises KeyNotFoundException
        /// instead of returning null.
        /// </summary>
        public static CanonLegacyCameraImageSetFormat GetFormat(ImageQuality imageQuality)
        {
            return AllImageSetFormats[imageQuality];
        }

        /// <summary>
        /// Prefixes the stored name with the brand, so CRAW_LargeJpeg prints as "Canon RAW +
        /// LargeJpeg".
        /// </summary>
        public override string ToString()
        {
            return "Canon " + ValueName;
        }
    }
}
