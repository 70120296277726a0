// Stand-in for Nikon's camera SDK and its .NET wrapper (namespace Nikon; the camera maker's SDK, whose
// *.md3 modules cannot be had here). A manager made for a module file that exists presents one attached
// camera (Stubs.NikonCamera) a moment later, as the SDK does on its own thread. The camera keeps its
// settings, takes a picture in the set compression level and hands the files that go to the computer
// over as ImageReady, then CaptureComplete, and returns live-view frames while live view is on.
// Written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace Nikon
{
    public enum eNkMAIDCapability
    {
        kNkMAIDCapability_ShutterSpeed = 1,
        kNkMAIDCapability_Aperture,
        kNkMAIDCapability_Sensitivity,
        kNkMAIDCapability_CompressionLevel,
        kNkMAIDCapability_SaveMedia
    }

    public enum eNkMAIDSaveMedia
    {
        kNkMAIDSaveMedia_Card,
        kNkMAIDSaveMedia_SDRAM,
        kNkMAIDSaveMedia_Card_SDRAM
    }

    public enum NikonImageType { Jpeg, Tiff, Raw }

    /// <summary>A list setting: its choices and the chosen one.</summary>
    public class NikonEnum
    {
        private readonly object[] _values;

        internal NikonEnum(object[] values, int index)
        {
            _values = values;
            Index = index;
        }

        public int Length => _values.Length;
        public int Index { get; set; }
        public object this[int index] => _values[index];
    }

    public class NikonImage
    {
        internal NikonImage(byte[] buffer, NikonImageType type)
        {
            Buffer = buffer;
            Type = type;
        }

        public byte[] Buffer { get; }
        public NikonImageType Type { get; }
    }

    public class NikonLiveViewImage
    {
        internal NikonLiveViewImage(byte[] jpegBuffer)
        {
            JpegBuffer = jpegBuffer;
        }

        public byte[] JpegBuffer { get; }
    }

    public class NikonManager
    {
        public NikonManager(string md3File)
        {
            if (!File.Exists(md3File))
            {
                throw new FileNotFoundException("Nikon module not found", md3File);
            }

            Name = Path.GetFileNameWithoutExtension(md3File);
            NikonCamera.Managers.Add(this);
            Task.Delay(100).ContinueWith(_ =>
            {
                if (NikonCamera.Managers.Contains(this))
                {
                    DeviceAdded?.Invoke(this, new NikonDevice());
                }
            });
        }

        public event Action<NikonManager, NikonDevice> DeviceAdded;
        public event Action<NikonManager, NikonDevice> DeviceRemoved;

        public string Name { get; }

        public void Shutdown() => NikonCamera.Managers.Remove(this);

        internal void OnRemoved(NikonDevice device) => DeviceRemoved?.Invoke(this, device);
    }

    public class NikonDevice
    {
        private readonly Dictionary<eNkMAIDCapability, NikonEnum> _enums = new Dictionary<eNkMAIDCapability, NikonEnum>
        {
            [eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed] = new NikonEnum(new object[] { "1/30", "1/60", "1/125", "1/250" }, 2),
            [eNkMAIDCapability.kNkMAIDCapability_Aperture] = new NikonEnum(new object[] { "2.8", "4", "5.6", "8", "11" }, 2),
            [eNkMAIDCapability.kNkMAIDCapability_Sensitivity] = new NikonEnum(new object[] { "100", "200", "400", "800" }, 2),
            [eNkMAIDCapability.kNkMAIDCapability_CompressionLevel] = new NikonEnum(new object[] { "JPEG Basic", "JPEG Normal", "JPEG Fine", "TIFF (RGB)", "RAW", "RAW + JPEG Fine" }, 2),
        };

        private uint _saveMedia = (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_Card;
        private int _liveFrames;

        internal NikonDevice()
        {
            NikonCamera.Device = this;
        }

        public event Action<NikonDevice, eNkMAIDCapability> CapabilityValueChanged;
        public event Action<NikonDevice, NikonImage> ImageReady;
        public event Action<NikonDevice, int> CaptureComplete;

        /// <summary>
        /// Both values are fixed in this stub, while the SDK wrapper reports the id and model of
        /// the camera that is actually attached.
        /// </summary>
        public uint Id => 1;
        public string Name => "D850";
        public bool LiveViewEnabled { get; set; }

        public bool SupportsCapability(eNkMAIDCapability capability)
            => _enums.ContainsKey(capability) || capability == eNkMAIDCapability.kNkMAIDCapability_SaveMedia;

        public NikonEnum GetEnum(eNkMAIDCapability capability)
        {
            lock (_enums)
            {
                var setting = Setting(capability);
                return new NikonEnum(Enumerable.Range(0, setting.Length).Select(i => setting[i]).ToArray(), setting.Index);
            }
        }

        public void SetEnum(eNkMAIDCapability capability, NikonEnum value)
        {
            lock (_enums)
            {
                var setting = Setting(capability);
                setting.Index = value.Index >= 0 && value.Index < setting.Length ? value.Index : throw new ArgumentOutOfRangeException(nameof(value));
            }

            Task.Run(() => CapabilityValueChanged?.Invoke(this, capability));
        }

        /// <summary>
        /// This stub accepts only SaveMedia with a defined value, while the SDK wrapper passes
        /// other unsigned capabilities on to the camera.
        /// </summary>
        public void SetUnsigned(eNkMAIDCapability capability, uint value)
        {
            _saveMedia = capability == eNkMAIDCapability.kNkMAIDCapability_SaveMedia && Enum.IsDefined(typeof(eNkMAIDSaveMedia), (int)value)
                ? value
                : throw new ArgumentException($"Camera refused {capability} = {value}");
        }

        /// <summary>Returns at once; the files going to the computer come as ImageReady, then CaptureComplete.</summary>
        public void Capture()
        {
            string quality, label;
            lock (_enums)
            {
                var compression = _enums[eNkMAIDCapability.kNkMAIDCapability_CompressionLevel];
                quality = (string)compression[compression.Index];
                label = $"Nikon {Name} {Value(eNkMAIDCapability.kNkMAIDCapability_ShutterSpeed)} f/{Value(eNkMAIDCapability.kNkMAIDCapability_Aperture)} ISO {Value(eNkMAIDCapability.kNkMAIDCapability_Sensitivity)}";
            }

            var toComputer = _saveMedia != (uint)eNkMAIDSaveMedia.kNkMAIDSaveMedia_Card;
            Task.Run(() =>
            {
                if (toComputer && quality.Contains("RAW"))
                {
                    ImageReady?.Invoke(this, new NikonImage(CameraFrames.Draw(label, "raw"), NikonImageType.Raw));
                }

                if (toComputer && (quality.Contains("JPEG") || quality.Contains("TIFF")))
                {
                    var tiff = quality.Contains("TIFF");
                    ImageReady?.Invoke(this, new NikonImage(CameraFrames.Draw(label, tiff ? ".tiff" : ".jpg"), tiff ? NikonImageType.Tiff : NikonImageType.Jpeg));
                }

                CaptureComplete?.Invoke(this, 0);
            });
        }

        /// <summary>Waits for the next frame, as the camera delivers them.</summary>
        public NikonLiveViewImage GetLiveViewImage()
        {
            if (!LiveViewEnabled)
            {
                throw new InvalidOperationException("Live view is off");
            }

            Thread.Sleep(60);
            return new NikonLiveViewImage(CameraFrames.Draw($"Nikon {Name} live view {++_liveFrames}", ".jpg", 320, 240));
        }

        private NikonEnum Setting(eNkMAIDCapability capability)
            => _enums.TryGetValue(capability, out var setting) ? setting : throw new NotSupportedException($"{capability} is not a list setting");

        private object Value(eNkMAIDCapability capability) => _enums[capability][_enums[capability].Index];
    }
}

namespace Stubs
{
    using Nikon;

    /// <summary>The camera that the Nikon SDK stand-in presents; Disconnect() unplugs it.</summary>
    public static class NikonCamera
    {
        internal static readonly List<NikonManager> Managers = new List<NikonManager>();

        internal static NikonDevice Device { get; set; }

        public static void Disconnect()
        {
            var device = Device;
            foreach (var manager in Managers.ToArray())
            {
                manager.OnRemoved(device);
            }
        }
    }
}
