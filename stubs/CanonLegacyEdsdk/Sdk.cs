// Stand-in for Canon's EDSDK as the older .NET wrapper that CameraControl's LegacyCanon uses presents it (the
// camera maker's SDK, which cannot be had here): its constants and value tables, written from their
// callers. The numbers are this stand-in's own (Tv, Av and ISO take the codes of the program's tables).
using System;
using System.Collections.Generic;
using System.Linq;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK
{
    public enum PropertyID { SaveTo = 1, ImageQuality, Tv, Av, ISOSpeed, FocusInfo }

    public enum PropertyEventID { PropertyChanged = 1 }

    public enum ObjectEventID { DirItemRequestTransfer = 1 }

    public enum StateEventID { Shutdown = 1 }

    public enum ErrorCode { DeviceBusy = 1, InvalidParameter }

    public enum SaveTo { Camera = 1, Host = 2, Both = 3 }

    public enum SaveTargetType { Computer = SaveTo.Host }

    public enum ImageQuality
    {
        LargeJpeg, LargeJpegNormal, LargeJpegFine, CRAW_LargeJpeg, CRAW_LargeJpegNormal, CRAW_LargeJpegFine,
        CRAW_MiddleJpegNormal, CRAW_MiddleJpegFine, CRAW_SmallJpeg, CRAW_SmallJpegNormal, CRAW_SmallJpegFine,
        CRAW_Middle1Jpeg, CRAW_Middle2Jpeg, CRAW_Small1JpegNormal, CRAW_Small1JpegFine, CRAW_Small2Jpeg,
        CRAW_Small3Jpeg, CRaw, MiddleJpegNormal, MiddleJpegFine, MRaw_LargeJpeg, MRaw_LargeJpegNormal,
        MRaw_LargeJpegFine, MRaw_MiddleJpegNormal, MRaw_MiddleJpegFine, MRaw_SmallJpeg, MRaw_SmallJpegNormal,
        MRaw_SmallJpegFine, MRaw_Middle1Jpeg, MRaw_Middle2Jpeg, MRaw_Small1JpegNormal, MRaw_Small1JpegFine,
        MRaw_Small2Jpeg, MRaw_Small3Jpeg, MRaw, SmallJpeg, SmallJpegNormal, SmallJpegFine, SCAW_LargeJpeg,
        SCAW_LargeJpegNormal, SCAW_LargeJpegFine, SCAW_MiddleJpegNormal, SCAW_MiddleJpegFine, SCAW_SmallJpeg,
        SCAW_SmallJpegNormal, SCAW_SmallJpegFine, SCAW_Middle1Jpeg, SCAW_Middle2Jpeg, SCAW_Small1JpegNormal,
        SCAW_Small1JpegFine, SCAW_Small2Jpeg, SCAW_Small3Jpeg, SCaw, Middle1Jpeg, Middle2Jpeg, Small1JpegNormal,
        Small1JpegFine, Small2Jpeg, Small3Jpeg
    }
}

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper
{
    /// <summary>A setting's code with its text; equal codes are equal values.</summary>
    public class CameraValue
    {
        public CameraValue(int intValue, string stringValue)
        {
            IntValue = intValue;
            StringValue = stringValue;
        }

        public int IntValue { get; }
        public string StringValue { get; }
        public override string ToString() => StringValue;
        public override bool Equals(object obj) => obj is CameraValue other && other.IntValue == IntValue;
        public override int GetHashCode() => IntValue;
    }

    public static class TvValues
    {
        /// <summary>
        /// Six Tv codes only, where the real table covers the camera's full range of shutter
        /// speeds; a code outside these six makes GetValue throw here.
        /// </summary>
        public static readonly IReadOnlyList<CameraValue> Values = new[]
        {
            new CameraValue(0x38, "1\""), new CameraValue(0x48, "1/4"), new CameraValue(0x58, "1/15"),
            new CameraValue(0x68, "1/60"), new CameraValue(0x70, "1/125"), new CameraValue(0x78, "1/250")
        };

        public static CameraValue GetValue(int code) => Values.First(v => v.IntValue == code);

        /// <summary>The exposure a value stands for: "1/60" or "1\"".</summary>
        internal static TimeSpan Exposure(int code)
        {
            var text = GetValue(code).StringValue;
            return TimeSpan.FromSeconds(text.StartsWith("1/") ? 1.0 / int.Parse(text.Substring(2)) : double.Parse(text.TrimEnd('"')));
        }
    }

    public static class AvValues
    {
        /// <summary>
        /// Five apertures only, where the real table lists the camera's full range.
        /// </summary>
        public static readonly IReadOnlyList<CameraValue> Values = new[]
        {
            new CameraValue(0x20, "2.8"), new CameraValue(0x28, "4"), new CameraValue(0x30, "5.6"),
            new CameraValue(0x38, "8"), new CameraValue(0x40, "11")
        };

        public static CameraValue GetValue(int code) => Values.First(v => v.IntValue == code);
    }

    public static class ISOValues
    {
        /// <summary>
        /// Five ISO speeds only, where the real table lists the camera's full range.
        /// </summary>
        public static readonly IReadOnlyList<CameraValue> Values = new[]
        {
            new CameraValue(0x48, "100"), new CameraValue(0x50, "200"), new CameraValue(0x58, "400"),
            new CameraValue(0x60, "800"), new CameraValue(0x68, "1600")
        };

        public static CameraValue GetValue(int code) => Values.First(v => v.IntValue == code);
    }

    /// <summary>Where the wrapper reports the errors of calls that return before the camera answers.</summary>
    public static class ErrorHandler
    {
        public static event Action<object, Exception> SevereErrorHappened;
        public static event Action<object, ErrorCode> NonSevereErrorHappened;

        internal static void ReportSevere(object sender, Exception exception) => SevereErrorHappened?.Invoke(sender, exception);

        internal static void ReportNonSevere(object sender, ErrorCode errorCode) => NonSevereErrorHappened?.Invoke(sender, errorCode);
    }
}
