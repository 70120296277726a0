// Stand-in for Canon's EDSDK: the one camera that it presents as attached, with a few settings that it
// keeps, the files a shot or a movie leaves, live view, and the events it sends back. The SDK attaches
// it when it is initialised; Disconnect() unplugs it (for the program's handling of a lost camera).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper;
using static Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.CanonNativeEnums;

namespace Stubs
{
    public sealed class CanonEdsdkCamera
    {
        // Codes as the program's tables read them: Tv 1/30-1/250, Av 2.8-11, ISO 100-1600.
        private static readonly Dictionary<PropertyType, uint[]> Choices = new Dictionary<PropertyType, uint[]>
        {
            [PropertyType.Tv] = new uint[] { 0x60, 0x68, 0x6d, 0x70, 0x78 },
            [PropertyType.Av] = new uint[] { 0x20, 0x28, 0x30, 0x38, 0x40 },
            [PropertyType.IsoSpeed] = new uint[] { 0x48, 0x50, 0x58, 0x60, 0x68 },
            [PropertyType.AeModeSelect] = new uint[] { 3 },
            [PropertyType.MeteringMode] = new uint[] { 3 },
            [PropertyType.ExposureCompensation] = new uint[] { 0 },
        };

        /// <summary>
        /// A property missing from this table answers PropertyUnavailable, including ones the real
        /// SDK reports, such as the product name or battery level.
        /// </summary>
        private readonly Dictionary<PropertyType, uint> _values = new Dictionary<PropertyType, uint>
        {
            [PropertyType.Tv] = 0x6d, [PropertyType.Av] = 0x30, [PropertyType.IsoSpeed] = 0x58,
            [PropertyType.AeModeSelect] = 3, [PropertyType.MeteringMode] = 3, [PropertyType.ExposureCompensation] = 0,
            [PropertyType.ImageQuality] = (uint)CanonNative.ImageQuality.LJFine,
            [PropertyType.SaveTo] = (uint)CanonNative.EdsSaveTo.Camera, [PropertyType.EvfOutputDevice] = (uint)EvfOutputDevice.TftLcd,
            [PropertyType.Record] = (uint)Recording.Enable, [PropertyType.MovieStatus] = 0, [PropertyType.Evfshutterbutton] = 0,
        };

        private readonly Stopwatch _recording = new Stopwatch();
        private Task _events = Task.CompletedTask;
        private int _fileNumber;
        private int _liveFrames;

        private CanonEdsdkCamera()
        {
            Handle = CanonNative.Register(this);
        }

        internal static CanonEdsdkCamera Attached { get; private set; }

        internal IntPtr Handle { get; }
        internal string Name => "Canon EOS Stand-in";
        internal string Port => "usb:stand-in";
        internal long HostCapacity { get; set; }
        internal Action<uint, IntPtr> ObjectHandler { get; set; }
        internal Action<uint, uint> PropertyHandler { get; set; }
        internal Action<uint> StateHandler { get; set; }

        /// <summary>Unplugs the camera: the SDK reports that it shut down and no longer lists it.</summary>
        public static void Disconnect()
        {
            var camera = Attached;
            Attached = null;
            camera?.Raise(() => camera.StateHandler?.Invoke((uint)StateEvent.Shutdown));
        }

        internal static void Attach() => Attached ??= new CanonEdsdkCamera();

        internal uint[] ChoicesOf(PropertyType property) => Choices.TryGetValue(property, out var values) ? values : null;

        internal uint Has(PropertyType property)
        {
            lock (_values)
            {
                return _values.ContainsKey(property) ? CanonNative.Ok : CanonNative.Error(EdsErrorCode.PropertyUnavailable);
            }
        }

        internal uint Get(PropertyType property, out uint value)
        {
            lock (_values)
            {
                return _values.TryGetValue(property, out value) ? CanonNative.Ok : CanonNative.Error(EdsErrorCode.PropertyUnavailable);
            }
        }

        internal uint Set(PropertyType property, uint value)
        {
            byte[] movie = null;
            lock (_values)
            {
                if (!_values.ContainsKey(property))
                {
                    return CanonNative.Error(EdsErrorCode.PropertyUnavailable);
                }

                var choices = ChoicesOf(property);
                var quality = ((CanonNative.ImageQuality)value).ToString();
                if ((choices != null && !choices.Contains(value))
                    || (property == PropertyType.ImageQuality && (!Enum.IsDefined(typeof(CanonNative.ImageQuality), (int)value) || quality.Contains('H'))))
                {
                    // This camera writes no HEIF.
                    return CanonNative.Error(EdsErrorCode.InvalidParameter);
                }

                if (property == PropertyType.Record)
                {
                    var now = (Recording)_values[PropertyType.Record];
                    var starting = value == (uint)Recording.Starting;
                    if (now != (starting ? Recording.Enable : Recording.MovieShootingIsUnderway) || (!starting && value != (uint)Recording.Stopping))
                    {
                        return CanonNative.Error(EdsErrorCode.DeviceBusy);
                    }

                    value = (uint)(starting ? Recording.MovieShootingIsUnderway : Recording.Enable);
                    _values[PropertyType.MovieStatus] = starting ? 1u : 0u;
                    if (starting)
                    {
                        _recording.Restart();
                    }
                    else
                    {
                        movie = CameraFrames.Movie(Name, _recording.Elapsed);
                    }
                }

                _values[property] = value;
            }

            RaiseProperty(property);
            if (property == PropertyType.Record)
            {
                RaiseProperty(PropertyType.MovieStatus);
                if (movie != null)
                {
                    Offer(new CameraFile($"MVI_{++_fileNumber:D4}.AVI", ImageType.Unknown, movie));
                }
            }

            return CanonNative.Ok;
        }

        /// <summary>A full press takes a picture in the set quality; a half press focuses (always found here).</summary>
        internal uint PressShutterButton(ShutterButtonParameter parameter)
        {
            if (parameter != ShutterButtonParameter.CompletelyNonrelease)
            {
                return CanonNative.Ok;
            }

            List<CameraFile> files;
            lock (_values)
            {
                var quality = ((CanonNative.ImageQuality)_values[PropertyType.ImageQuality]).ToString();
                var label = $"{Name} Tv 0x{_values[PropertyType.Tv]:x2} Av 0x{_values[PropertyType.Av]:x2} ISO 0x{_values[PropertyType.IsoSpeed]:x2}";
                var rawPart = new[] { "CRAW", "MRAW", "SRAW", "RAW" }.FirstOrDefault(quality.StartsWith) ?? "";
                var number = ++_fileNumber;
                files = new List<CameraFile>();
                if (rawPart != "")
                {
                    files.Add(new CameraFile($"IMG_{number:D4}.{(rawPart == "CRAW" ? "CR3" : "CR2")}", rawPart == "CRAW" ? ImageType.Cr3 : ImageType.Cr2, CameraFrames.Draw(label, "raw")));
                }

                if (quality.Length > rawPart.Length)
                {
                    files.Add(new CameraFile($"IMG_{number:D4}.JPG", ImageType.Jpg, CameraFrames.Draw(label, ".jpg")));
                }

                var toHost = (_values[PropertyType.SaveTo] & (uint)CanonNative.EdsSaveTo.Host) != 0;
                if (toHost && HostCapacity < files.Sum(f => f.Data.LongLength))
                {
                    // The camera will not send to a host that has not told it of enough room.
                    return CanonNative.Error(EdsErrorCode.NotSupported);
                }

                if (!toHost)
                {
                    return CanonNative.Ok;
                }
            }

            files.ForEach(Offer);
            return CanonNative.Ok;
        }

        /// <summary>A JPEG frame while the PC is the live view output device; null (not ready) otherwise.</summary>
        internal byte[] LiveViewFrame()
        {
            Get(PropertyType.EvfOutputDevice, out var device);
            return (device & (uint)EvfOutputDevice.PC) == 0 ? null : CameraFrames.Draw($"{Name} live view {++_liveFrames}", ".jpg", 320, 240);
        }

        private void Offer(CameraFile file)
        {
            var reference = CanonNative.Register(file);
            Raise(() => ObjectHandler?.Invoke((uint)ObjectEvent.DirItemRequestTransfer, reference));
        }

        private void RaiseProperty(PropertyType property) => Raise(() => PropertyHandler?.Invoke((uint)PropertyEvent.PropertyChanged, (uint)property));

        /// <summary>Events reach the program in order, off the caller's thread.</summary>
        private void Raise(Action callback)
        {
            lock (_values)
            {
                _events = _events.ContinueWith(_ => callback(), TaskScheduler.Default);
            }
        }

        internal sealed class CameraFile
        {
            public CameraFile(string name, ImageType type, byte[] data)
            {
                Name = name;
                Type = type;
                Data = data;
            }

            public string Name { get; }
            public ImageType Type { get; }
            public byte[] Data { get; }
        }
    }
}
