// Stand-in for Canon's EDSDK (the camera maker's SDK, a native library that cannot be had here), in
// the .NET form that CameraControl.EDSDK.Wrapper (CanonCameraLowLevelApi, CanonLowLevelApi) and CameraControl call. It presents one
// attached camera (Stubs.CanonEdsdkCamera) that keeps its settings, takes a picture on a full press of
// the shutter button and offers its files for download, shows live view while the output device is the
// PC and records a movie; it answers through the event handlers that are registered, on a thread of
// its own, as the SDK does. Written from its callers; results are this stand-in's own codes.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Stubs;
using static Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.CanonNativeEnums;

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper
{
    public static class CanonNative
    {
        private static readonly ConcurrentDictionary<IntPtr, object> Objects = new ConcurrentDictionary<IntPtr, object>();
        private static long _lastHandle;

        public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);

        public delegate uint EdsPropertyEventHandler(uint inEvent, uint inPropertyId, uint inParam, IntPtr inContext);

        public delegate uint EdsStateEventHandler(uint inEvent, uint inParameter, IntPtr inContext);

        public delegate uint EdsProgressCallback(uint inPercent, IntPtr inContext, ref bool outCancel);

        public enum EdsDataType { UInt32 }

        public enum EdsProgressOption { Periodically }

        public enum EdsSaveTo { Camera = 1, Host = 2, Both = 3 }

        /// <summary>RAW part first (RAW, MRAW, SRAW, CRAW), then the JPEG (J) or HEIF (H) part.</summary>
        public enum ImageQuality
        {
            LJF, M1JF, M2JF, SJF, LJFine, LJNormal, MJFine, MJNormal, SJFine, SJNormal, S1JFine, S1JNormal, S2JF, S3JF,
            RAW, RAWLJFine, RAWLJNormal, RAWMJFine, RAWMJNormal, RAWSJFine, RAWSJNormal, RAWS1JFine, RAWS1JNormal,
            RAWS2JF, RAWS3JF, RAWLJ, RAWM1J, RAWM2J, RAWSJ, MRAW, MRAWLJFine, MRAWLJNormal, MRAWMJFine, MRAWMJNormal,
            MRAWSJFine, MRAWSJNormal, MRAWS1JFine, MRAWS1JNormal, MRAWS2JF, MRAWS3JF, MRAWLJ, MRAWM1J, MRAWM2J, MRAWSJ,
            SRAW, SRAWLJFine, SRAWLJNormal, SRAWMJFine, SRAWMJNormal, SRAWSJFine, SRAWSJNormal, SRAWS1JFine,
            SRAWS1JNormal, SRAWS2JF, SRAWS3JF, SRAWLJ, SRAWM1J, SRAWM2J, SRAWSJ, CRAW, CRAWLJFine, CRAWMJFine,
            CRAWM1JFine, CRAWM2JFine, CRAWSJFine, CRAWS1JFine, CRAWS2JFine, CRAWS3JFine, CRAWLJNormal, CRAWMJNormal,
            CRAWM1JNormal, CRAWM2JNormal, CRAWSJNormal, CRAWS1JNormal, CRAWLJ, CRAWM1J, CRAWM2J, CRAWSJ, HLJ, RAWHLJ,
            CRAWHLJ, HLJFine, HLJNormal, HMJFine, HMJNormal, HS1JFine, HS1JNormal, HS2JF, RAWHLJFine, RAWHLJNormal,
            RAWHMJFine, RAWHMJNormal, RAWHS1JFine, RAWHS1JNormal, RAWHS2JF, CRAWHLJFine, CRAWHLJNormal, CRAWHMJFine,
            CRAWHMJNormal, CRAWHS1JFine, CRAWHS1JNormal, CRAWHS2JF
        }

        public struct EdsDeviceInfo
        {
            public string szPortName;
            public string szDeviceDescription;
        }

        public struct EdsCapacity
        {
            public int NumberOfFreeClusters;
            public int BytesPerSector;
            public int Reset;
        }

        /// <summary>The values a property may take (read through Helpers.GetIndexes).</summary>
        public struct EdsPropertyDesc
        {
            internal uint[] Values;
        }

        public static uint EdsInitializeSDK()
        {
            CanonEdsdkCamera.Attach();
            return Ok;
        }

        /// <summary>
        /// Only returns Ok: the camera and every handle stay registered, whereas the real SDK ends
        /// its use and frees its resources here.
        /// </summary>
        public static uint EdsTerminateSDK() => Ok;

        public static uint EdsGetCameraList(out IntPtr cameraList)
        {
            var camera = CanonEdsdkCamera.Attached;
            cameraList = Register(camera == null ? Array.Empty<IntPtr>() : new[] { camera.Handle });
            return Ok;
        }

        public static uint EdsGetChildCount(IntPtr list, out int count)
        {
            count = Find<IntPtr[]>(list)?.Length ?? 0;
            return Find<IntPtr[]>(list) == null ? Error(EdsErrorCode.InvalidHandle) : Ok;
        }

        public static uint EdsGetChildAtIndex(IntPtr list, int index, out IntPtr child)
        {
            var items = Find<IntPtr[]>(list);
            child = items != null && index >= 0 && index < items.Length ? items[index] : IntPtr.Zero;
            return child == IntPtr.Zero ? Error(EdsErrorCode.InvalidParameter) : Ok;
        }

        /// <summary>A camera stays while it is attached; any other object is dropped.</summary>
        public static uint EdsRelease(IntPtr reference)
        {
            // The real SDK counts references and frees an object only when its count reaches zero,
            // but here a single release drops any object except a camera.
            if (!Objects.TryGetValue(reference, out var item))
            {
                return Error(EdsErrorCode.InvalidHandle);
            }

            if (!(item is CanonEdsdkCamera))
            {
                Forget(reference);
            }

            return Ok;
        }

        public static uint EdsGetDeviceInfo(IntPtr camera, out EdsDeviceInfo deviceInfo)
        {
            var cam = Find<CanonEdsdkCamera>(camera);
            deviceInfo = new EdsDeviceInfo { szDeviceDescription = cam?.Name, szPortName = cam?.Port };
            return cam == null ? Error(EdsErrorCode.InvalidHandle) : Ok;
        }

        /// <summary>
        /// No session state is kept, so other calls work on a camera with no open session, which
        /// the real SDK refuses; closing only checks the handle.
        /// </summary>
        public static uint EdsOpenSession(IntPtr camera) => Find<CanonEdsdkCamera>(camera) == null ? Error(EdsErrorCode.InvalidHandle) : Ok;

        public static uint EdsCloseSession(IntPtr camera) => EdsOpenSession(camera);

        /// <summary>
        /// The inEvent argument is ignored, so the handler gets every object event rather than only
        /// the one asked for.
        /// </summary>
        public static uint EdsSetObjectEventHandler(IntPtr camera, uint inEvent, EdsObjectEventHandler handler, IntPtr context)
            => With(camera, cam => cam.ObjectHandler = handler == null ? null : (e, r) => handler(e, r, context));

        /// <summary>
        /// The inEvent argument is ignored here too, and the handler always receives 0 as inParam.
        /// </summary>
        public static uint EdsSetPropertyEventHandler(IntPtr camera, uint inEvent, EdsPropertyEventHandler handler, IntPtr context)
            => With(camera, cam => cam.PropertyHandler = handler == null ? null : (e, p) => handler(e, p, 0, context));

        public static uint EdsSetCameraStateEventHandler(IntPtr camera, uint inEvent, EdsStateEventHandler handler, IntPtr context)
            => With(camera, cam => cam.StateHandler = handler == null ? null : e => handler(e, 0, context));

        /// <summary>
        /// The Reset field is ignored.
        /// </summary>
        public static uint EdsSetCapacity(IntPtr camera, EdsCapacity capacity)
            => With(camera, cam => cam.HostCapacity = (long)capacity.BytesPerSector * capacity.NumberOfFreeClusters);

        public static uint EdsGetPropertySize(IntPtr camera, uint property, int inParam, out EdsDataType type, out int size)
        {
            // Every property is reported as a 4-byte UInt32, including those the real SDK gives as
            // strings or structures.
            type = EdsDataType.UInt32;
            size = sizeof(uint);
            var cam = Find<CanonEdsdkCamera>(camera);
            return cam == null ? Error(EdsErrorCode.InvalidHandle) : cam.Has((PropertyType)property);
        }

        public static uint EdsSetPropertyData(IntPtr camera, uint property, int inParam, int size, object data)
        {
            var cam = Find<CanonEdsdkCamera>(camera);
            return cam == null ? Error(EdsErrorCode.InvalidHandle) : cam.Set((PropertyType)property, Convert.ToUInt32(data));
        }

        public static uint EdsGetPropertyData(IntPtr camera, uint property, int inParam, out uint data)
        {
            data = 0;
            var cam = Find<CanonEdsdkCamera>(camera);
            return cam == null ? Error(EdsErrorCode.InvalidHandle) : cam.Get((PropertyType)property, out data);
        }

        public static uint EdsGetPropertyDesc(IntPtr camera, uint property, out EdsPropertyDesc desc)
        {
            var cam = Find<CanonEdsdkCamera>(camera);
            desc = new EdsPropertyDesc { Values = cam?.ChoicesOf((PropertyType)property) ?? Array.Empty<uint>() };
            return cam == null ? Error(EdsErrorCode.InvalidHandle) : cam.Has((PropertyType)property);
        }

        public static uint EdsSendCommand(IntPtr camera, uint command, int inParam)
        {
            var cam = Find<CanonEdsdkCamera>(camera);
            if (cam == null)
            {
                return Error(EdsErrorCode.InvalidHandle);
            }

            // Only PressShutterButton is carried out; any other command, TakePicture among them,
            // gives NotSupported, though the real SDK accepts it.
            return (Command)command == Command.PressShutterButton ? cam.PressShutterButton((ShutterButtonParameter)inParam) : Error(EdsErrorCode.NotSupported);
        }

        public static uint EdsSetProgressCallback(IntPtr stream, EdsProgressCallback callback, EdsProgressOption option, IntPtr context)
        {
            var target = Find<SDKStream>(stream);
            if (target != null)
            {
                target.Progress = callback == null ? null : percent => { var cancel = false; callback(percent, context, ref cancel); };
            }

            return target == null ? Error(EdsErrorCode.InvalidHandle) : Ok;
        }

        public static uint EdsDownload(IntPtr dirItem, ulong size, IntPtr stream)
        {
            var file = Find<CanonEdsdkCamera.CameraFile>(dirItem);
            var target = Find<SDKStream>(stream);
            if (file == null || target == null)
            {
                return Error(EdsErrorCode.InvalidHandle);
            }

            // The file is written in one step and progress is reported once, at 100, instead of
            // periodically as the progress option asks.
            target.Fill(file.Data, (int)Math.Min(size, (ulong)file.Data.Length));
            target.Progress?.Invoke(100);
            return Ok;
        }

        public static uint EdsDownloadComplete(IntPtr dirItem) => Find<CanonEdsdkCamera.CameraFile>(dirItem) == null ? Error(EdsErrorCode.InvalidHandle) : Ok;

        /// <summary>An evf image is kept as the stream that its frames are written to.</summary>
        public static uint EdsCreateEvfImageRef(IntPtr stream, out IntPtr evfImage)
        {
            var target = Find<SDKStream>(stream);
            evfImage = target == null ? IntPtr.Zero : Register(new[] { target });
            return target == null ? Error(EdsErrorCode.InvalidHandle) : Ok;
        }

        public static uint EdsDownloadEvfImage(IntPtr camera, IntPtr evfImage)
        {
            var cam = Find<CanonEdsdkCamera>(camera);
            var target = Find<SDKStream[]>(evfImage);
            if (cam == null || target == null)
            {
                return Error(EdsErrorCode.InvalidHandle);
            }

            var frame = cam.LiveViewFrame();
            if (frame == null)
            {
                return Error(EdsErrorCode.ObjectNotReady);
            }

            target[0].Fill(frame, frame.Length);
            return Ok;
        }

        internal static uint Ok => (uint)EdsErrorCode.Ok;

        internal static uint Error(EdsErrorCode code) => (uint)code;

        internal static IntPtr Register(object item)
        {
            var handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
            Objects[handle] = item;
            return handle;
        }

        internal static T Find<T>(IntPtr handle) where T : class => Objects.TryGetValue(handle, out var item) ? item as T : null;

        internal static void Forget(IntPtr handle) => Objects.TryRemove(handle, out _);

        private static uint With(IntPtr camera, Action<CanonEdsdkCamera> action)
        {
            var cam = Find<CanonEdsdkCamera>(camera);
            if (cam == null)
            {
                return Error(EdsErrorCode.InvalidHandle);
            }

            action(cam);
            return Ok;
        }
    }
}
