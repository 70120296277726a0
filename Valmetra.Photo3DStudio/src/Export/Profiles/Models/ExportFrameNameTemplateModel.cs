/*
 * Collects the values a frame file-name template can refer to for one exported image. Grid
 * coordinates are set only when the image's photo set has rows, and otherwise stay 0. Blank source
 * names and product codes get fallbacks. The clock properties are read live.
 */
using System;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Utility.Extensions;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    public class ExportFrameNameTemplateModel
    {
        public ExportFrameNameTemplateModel(PhotoSetImage image, int rowIndex, int imageNumber, int singleFrameNumber)
        {
            if (image.PhotoSet?.Rows != null && image.PhotoSet.Rows.Count > 0)
            {
                FrameNumberX = image.OrderingId;
                FrameNumberY = rowIndex;
            }

            SourceName = image.SourceName.NullOrWhitespaceAsNull() ?? "SOURCE_NAME_MISSING";
            // A missing photo set or a blank product code falls back to the image number, so
            // imageNumber 7 gives "7".
            ProductCode = image.PhotoSet?.Project.ProductCode.NullOrWhitespaceAsNull() ?? imageNumber.ToString();
            SingleFrameNumber = singleFrameNumber;
        }

        public int FrameNumberX { get; }

        public int FrameNumberY { get; }

        public string SourceName { get; }

        public string ProductCode { get; }

        /// <summary>
        /// Read on each access, so a template gets the time it is rendered, not the time this
        /// object was built.
        /// </summary>
        public DateTime DateTimeNow => DateTime.Now;

        public DateTime DateTimeUtcNow => DateTime.UtcNow;

        public int SingleFrameNumber { get; }
    }
}
