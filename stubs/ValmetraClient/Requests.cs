// Stand-in for the cloud SDK's request and response types (the SDK is not served). Namespace
// Valmetra: the cloud export imports no namespace for them.
namespace Valmetra
{
    public enum InitiateUploadResult
    {
        Success,
        PhotoSetsCountLimitReached,
        OriginalImagesSizeLimitReached
    }

    public class InitiateUploadRequest
    {
        public string ProductCode { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int HorizontalFramesCount { get; set; }

        public int VerticalFramesCount { get; set; }
    }

    public class InitiateUploadResponse
    {
        public InitiateUploadResult Result { get; set; }

        /// <summary>The reserved photo set's id; set when <see cref="Result"/> is Success.</summary>
        public string SuccessPhotoSetId { get; set; }
    }

    public class UploadFrameRequest
    {
        public string PhotoSetId { get; set; }

        public byte[] ImageBytes { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }
    }

    public class UploadFinishRequest
    {
        public string PhotoSetId { get; set; }
    }
}
