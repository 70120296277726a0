// Stand-in for Canon's EDSDK: the objects that CameraControl and CameraControl.EDSDK.Wrapper take from it — a file offered for
// download (DownloadInfo), the SDK's memory stream (SDKStream) that downloads and live-view frames are
// written into, the result checks (Helpers.ReturnValueHandler, Helpers.GetIndexes) and the SDK's error
// (Exceptions.CanonException). Written from their callers.
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.Exceptions;
using static Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.CanonNativeEnums;

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper
{
    public enum ImageType { Unknown, Jpg, Crw, Cr2, Cr3 }

    /// <summary>A file that the camera offers, read from its directory item.</summary>
    public class DownloadInfo
    {
        public DownloadInfo(IntPtr reference)
        {
            var file = CanonNative.Find<Stubs.CanonEdsdkCamera.CameraFile>(reference)
                       ?? throw new CanonException(EdsErrorCode.InvalidHandle, nameof(DownloadInfo));
            Reference = reference;
            FileName = file.Name;
            Type = file.Type;
            Size = (ulong)file.Data.LongLength;
        }

        public IntPtr Reference { get; }
        public string FileName { get; }
        public ImageType Type { get; }
        public ulong Size { get; }
    }

    /// <summary>The SDK's memory stream: a handle that the SDK writes into, read as a Stream.</summary>
    public class SDKStream : Stream
    {
        private readonly MemoryStream _data;

        public SDKStream(long capacity)
        {
            _data = new MemoryStream((int)capacity);
            Reference = CanonNative.Register(this);
        }

        public IntPtr Reference { get; }
        internal Action<uint> Progress { get; set; }
        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => true;
        public override long Length => _data.Length;

        public override long Position
        {
            get => _data.Position;
            set => _data.Position = value;
        }

        public override void Flush() => _data.Flush();
        public override int Read(byte[] buffer, int offset, int count) => _data.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => _data.Seek(offset, origin);
        public override void SetLength(long value) => _data.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => _data.Write(buffer, offset, count);

        /// <summary>What the SDK writes: the stream then holds <paramref name="count"/> bytes, read from the start.</summary>
        internal void Fill(byte[] bytes, int count)
        {
            _data.SetLength(0);
            _data.Write(bytes, 0, count);
            _data.Position = 0;
        }

        protected override void Dispose(bool disposing)
        {
            CanonNative.Forget(Reference);
            _data.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.Helpers
{
    public static class ReturnValueHandler
    {
        /// <summary>Throws <see cref="CanonException"/> for any result but success.</summary>
        public static void CheckReturnValue(uint result, string operation)
        {
            if (result != (uint)EdsErrorCode.Ok)
            {
                throw new CanonException((EdsErrorCode)result, operation);
            }
        }

        public static void CheckReturnValue(ReturnValue result, string operation) => CheckReturnValue((uint)result, operation);

        public static void CheckReturnValueLogErrors(Func<uint> call)
        {
            try
            {
                CheckReturnValue(call(), call.Method.Name);
            }
            catch (CanonException exception)
            {
                Log.Error(exception, "Canon SDK call failed");
            }
        }
    }

    public static class EdsPropertyDescExtensions
    {
        public static IEnumerable<uint> GetIndexes(this CanonNative.EdsPropertyDesc desc) => desc.Values ?? Array.Empty<uint>();
    }
}

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.Exceptions
{
    public class CanonException : Exception
    {
        public CanonException(EdsErrorCode errorCode, string operation)
            : base($"Canon SDK error {errorCode} in {operation}")
        {
            ErrorCode = errorCode;
        }

        public EdsErrorCode ErrorCode { get; }
    }
}
