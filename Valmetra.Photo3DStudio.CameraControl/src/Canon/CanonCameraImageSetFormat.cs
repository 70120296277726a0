/*
 * Holds a fixed catalogue of Canon image quality settings, each paired with a display name and the
 * number of image files one shot produces under that setting. The table is built once, when the
 * class is first touched, and is keyed by ImageQuality, so each listed setting maps to one shared
 * instance. Callers either enumerate AllImageSetFormats to offer choices or call GetFormat to turn
 * a quality value read from a camera into its format object. The constructor is private, so the
 * table is the only source of instances.
 */
using System.Collections.Generic;
using System.Linq;
using static Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.CanonNative;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    /// <summary>
    /// Immutable record exposed through ICameraImageSetFormat; all its state is fixed by the table
    /// entry that created it, and ToString prefixes the vendor name, so a list built from the table
    /// reads, for example, Canon Jpeg Large.
    /// </summary>
    public class CanonCameraImageSetFormat : ICameraImageSetFormat
    {
        /// <summary>
        /// Keyed by each entry's ImageQuality via ToDictionary, which throws on a repeated key; as
        /// a static field initializer, a quality listed twice would make the first access to the
        /// class fail with TypeInitializationException, so each entry needs a distinct quality. A
        /// lone JPEG, HEIF or RAW-family setting has an image count of 1, and any RAW, CRAW, MRAW
        /// or SRAW paired with a JPEG or HEIF has 2; RAWLJFine, for instance, yields 2 files per
        /// shot. Qualities not listed here have no format.
        /// </summary>
        public static readonly IReadOnlyDictionary<ImageQuality, CanonCameraImageSetFormat> AllImageSetFormats =
            new []
            {
                new CanonCameraImageSetFormat(ImageQuality.LJF, "Jpeg Large", 1),
                new CanonCameraImageSetFormat(ImageQuality.M1JF, "Jpeg Middle1", 1),
                new CanonCameraImageSetFormat(ImageQuality.M2JF, "Jpeg Middle2", 1),
                new CanonCameraImageSetFormat(ImageQuality.SJF, "Jpeg Small", 1),
                new CanonCameraImageSetFormat(ImageQuality.LJFine, "Jpeg Large Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.LJNormal, "Jpeg Large Normal", 1),
                new CanonCameraImageSetFormat(ImageQuality.MJFine, "Jpeg Middle Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.MJNormal, "Jpeg Middle Normal", 1),
                new CanonCameraImageSetFormat(ImageQuality.SJFine, "Jpeg Small Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.SJNormal, "Jpeg Small Normal", 1),
                new CanonCameraImageSetFormat(ImageQuality.S1JFine, "Jpeg Small1 Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.S1JNormal, "Jpeg Small1 Normal", 1),
                new CanonCameraImageSetFormat(ImageQuality.S2JF, "Jpeg Small2", 1),
                new CanonCameraImageSetFormat(ImageQuality.S3JF, "Jpeg Small3", 1),
                new CanonCameraImageSetFormat(ImageQuality.RAW, "RAW", 1),
                new CanonCameraImageSetFormat(ImageQuality.RAWLJFine, "RAW + Jpeg Large Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWLJNormal, "RAW + Jpeg Large Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWMJFine, "RAW + Jpeg Middle Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWMJNormal, "RAW + Jpeg Middle Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWSJFine, "RAW + Jpeg Small Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWSJNormal, "RAW + Jpeg Small Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWS1JFine, "RAW + Jpeg Small1 Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWS1JNormal, "RAW + Jpeg Small1 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWS2JF, "RAW + Jpeg Small2", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWS3JF, "RAW + Jpeg Small3", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWLJ, "RAW + Jpeg Large", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWM1J, "RAW + Jpeg Middle1", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWM2J, "RAW + Jpeg Middle2", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWSJ, "RAW + Jpeg Small", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAW, "MRAW(SRAW1)", 1),
                new CanonCameraImageSetFormat(ImageQuality.MRAWLJFine, "MRAW(SRAW1) + Jpeg Large Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWLJNormal, "MRAW(SRAW1) + Jpeg Large Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWMJFine, "MRAW(SRAW1) + Jpeg Middle Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWMJNormal, "MRAW(SRAW1) + Jpeg Middle Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWSJFine, "MRAW(SRAW1) + Jpeg Small Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWSJNormal, "MRAW(SRAW1) + Jpeg Small Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWS1JFine, "MRAW(SRAW1) + Jpeg Small1 Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWS1JNormal, "MRAW(SRAW1) + Jpeg Small1 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWS2JF, "MRAW(SRAW1) + Jpeg Small2", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWS3JF, "MRAW(SRAW1) + Jpeg Small3", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWLJ, "MRAW(SRAW1) + Jpeg Large", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWM1J, "MRAW(SRAW1) + Jpeg Middle1", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWM2J, "MRAW(SRAW1) + Jpeg Middle2", 2),
                new CanonCameraImageSetFormat(ImageQuality.MRAWSJ, "MRAW(SRAW1) + Jpeg Small", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAW, "SRAW(SRAW2)", 1),
                new CanonCameraImageSetFormat(ImageQuality.SRAWLJFine, "SRAW(SRAW2) + Jpeg Large Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWLJNormal, "SRAW(SRAW2) + Jpeg Large Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWMJFine, "SRAW(SRAW2) + Jpeg Middle Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWMJNormal, "SRAW(SRAW2) + Jpeg Middle Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWSJFine, "SRAW(SRAW2) + Jpeg Small Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWSJNormal, "SRAW(SRAW2) + Jpeg Small Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWS1JFine, "SRAW(SRAW2) + Jpeg Small1 Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWS1JNormal, "SRAW(SRAW2) + Jpeg Small1 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWS2JF, "SRAW(SRAW2) + Jpeg Small2", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWS3JF, "SRAW(SRAW2) + Jpeg Small3", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWLJ, "SRAW(SRAW2) + Jpeg Large", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWM1J, "SRAW(SRAW2) + Jpeg Middle1", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWM2J, "SRAW(SRAW2) + Jpeg Middle2", 2),
                new CanonCameraImageSetFormat(ImageQuality.SRAWSJ, "SRAW(SRAW2) + Jpeg Small", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAW, "CRAW", 1),
                new CanonCameraImageSetFormat(ImageQuality.CRAWLJFine, "CRAW + Jpeg Large Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWMJFine, "CRAW + Jpeg Middle Fine ", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWM1JFine, "CRAW + Jpeg Middle1 Fine ", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWM2JFine, "CRAW + Jpeg Middle2 Fine ", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWSJFine, "CRAW + Jpeg Small Fine ", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWS1JFine, "CRAW + Jpeg Small1 Fine ", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWS2JFine, "CRAW + Jpeg Small2 Fine ", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWS3JFine, "CRAW + Jpeg Small3 Fine ", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWLJNormal, "CRAW + Jpeg Large Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWMJNormal, "CRAW + Jpeg Middle Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWM1JNormal, "CRAW + Jpeg Middle1 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWM2JNormal, "CRAW + Jpeg Middle2 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWSJNormal, "CRAW + Jpeg Small Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWS1JNormal, "CRAW + Jpeg Small1 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWLJ, "CRAW + Jpeg Large", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWM1J, "CRAW + Jpeg Middle1", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWM2J, "CRAW + Jpeg Middle2", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWSJ, "CRAW + Jpeg Small", 2),
                new CanonCameraImageSetFormat(ImageQuality.HLJ, "HEIF Large", 1),
                new CanonCameraImageSetFormat(ImageQuality.RAWHLJ, "RAW  + HEIF Large", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHLJ, "CRAW + HEIF Large", 2),
                new CanonCameraImageSetFormat(ImageQuality.HLJFine, "HEIF Large Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.HLJNormal, "HEIF Large Normal", 1),
                new CanonCameraImageSetFormat(ImageQuality.HMJFine, "HEIF Middle Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.HMJNormal, "HEIF Middle Normal", 1),
                new CanonCameraImageSetFormat(ImageQuality.HS1JFine, "HEIF Small1 Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.HS1JNormal, "HEIF Small1 Normal", 1),
                new CanonCameraImageSetFormat(ImageQuality.HS2JF, "HEIF Small2 Fine", 1),
                new CanonCameraImageSetFormat(ImageQuality.RAWHLJFine, "RAW + HEIF Large Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWHLJNormal, "RAW + HEIF Large Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWHMJFine, "RAW + HEIF Middle Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWHMJNormal, "RAW + HEIF Middle Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWHS1JFine, "RAW + HEIF Small1 Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWHS1JNormal, "RAW + HEIF Small1 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.RAWHS2JF, "RAW + HEIF Small2 Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHLJFine, "CRAW + HEIF Large Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHLJNormal, "CRAW + HEIF Large Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHMJFine, "CRAW + HEIF Middle Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHMJNormal, "CRAW + HEIF Middle Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHS1JFine, "CRAW + HEIF Small1 Fine", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHS1JNormal, "CRAW + HEIF Small1 Normal", 2),
                new CanonCameraImageSetFormat(ImageQuality.CRAWHS2JF, "CRAW + HEIF Small2 Fine", 2)
            }.ToDictionary(fmt => fmt.ImageQuality);

        /// <summary>
        /// Private so that only the table above creates instances; the three arguments are stored
        /// unchanged with no validation, so the name and count must be correct where each entry is
        /// written.
        /// </summary>
        private CanonCameraImageSetFormat(ImageQuality imageQuality, string formatName, int imagesCount)
        {
            ImageQuality = imageQuality;
            ValueName = formatName;
            ImagesCount = imagesCount;
        }

        /// <summary>
        /// Key of this entry in AllImageSetFormats, so for any entry GetFormat(entry.ImageQuality)
        /// returns that same object.
        /// </summary>
        public ImageQuality ImageQuality { get; }
        /// <summary>
        /// Number of files one capture yields with this setting: 1 for a single JPEG, HEIF or RAW
        /// variant, 2 when a RAW variant is paired with a JPEG or HEIF, for example 2 for CRAWHLJ
        /// and 1 for HLJ.
        /// </summary>
        public int ImagesCount { get; }

        /// <summary>
        /// Human-readable label taken from the table, such as SRAW(SRAW2) + Jpeg Small; ToString
        /// builds on it.
        /// </summary>
        public string ValueName { get; }

        /// <summary>
        /// Looks up the shared instance for a quality value; a quality with no entry makes the
        /// dictionary indexer throw KeyNotFoundException, so callers that may receive values
        /// outside the table can test AllImageSetFormats with ContainsKey or TryGetValue first.
        /// </summary>
        public static CanonCameraImageSetFormat GetFormat(ImageQuality imageQuality)
        {
            // Returns the same object on every call for a given quality, so two results for one
            // quality compare equal by reference.
            return AllImageSetFormats[imageQuality];
        }

        /// <summary>
        /// Vendor name plus ValueName: the RAW entry prints as Canon RAW and RAWLJFine as Canon RAW
        /// + Jpeg Large Fine.
        /// </summary>
        public override string ToString() => $"Canon {ValueName}";
    }
}
