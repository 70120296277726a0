// Stand-in for Canon's EDSDK as the older .NET wrapper that CameraControl's LegacyCanon uses presents it
// (CanonAPI, Camera, DownloadInfo; the camera maker's SDK cannot be had here). It presents one attached
// camera (Stubs.CanonLegacyCamera) that keeps its settings, exposes for as long as its shutter speed
// says and refuses a shot while it is still exposing, offers the shot's files for download in the set
// quality and streams live view; events come on a thread of its own, errors of calls that returned
// already go to ErrorHandler. Written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Stubs;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base
{
    public class CanonAPI : IDisposable
    {
        public CanonAPI()
        {
            CanonLegacyCamera.Attach();
        }

        public List<Camera> GetCameraList()
        {
            var device = CanonLegacyCamera.Attached;
            return device == null ? new List<Camera>() : new List<Camera> { new Camera(device) };
        }

        /// <summary>
        /// Does nothing here, whereas the real wrapper shuts the SDK down when it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadInfo
    {
        internal DownloadInfo(string fileName, bool isRaw, byte[] data)
        {
            FileName = fileName;
            IsRAW = isRaw;
            Data = data;
        }

        public string FileName { get; }
        public bool IsRAW { get; }
        internal byte[] Data { get; }
    }

    public class Camera : IDisposable
    {
        private readonly CanonLegacyCamera _device;

        internal Camera(CanonLegacyCamera device)
        {
            _device = device;
        }

        public event Action<Camera, DownloadInfo> DownloadReady;
        public event Action<Camera, PropertyEventID, PropertyID, int> PropertyChanged;
        public event Action<Camera, Stream> LiveViewUpdated;
        public event Action<Camera> CameraHasShutdown;
        public event Action<Camera, ObjectEventID, IntPtr> ObjectChanged;
        public event Action<Camera, StateEventID, int> StateChanged;

        public string DeviceName => _device.Name;
        public long ID => _device.Id;
        /// <summary>
        /// A fixed text for every camera, while the real wrapper reports the port that the camera
        /// is attached to.
        /// </summary>
        public string PortName => "usb:stand-in";
        public bool IsRecordAvailable => false;
        public bool IsLiveViewOn { get; private set; }

        public void OpenSession() => _device.Session = this;

        /// <summary>
        /// inParam is ignored here; the real wrapper hands it to the SDK along with the property.
        /// </summary>
        public void SetSetting(PropertyID propertyId, object value, int inParam = 0)
        {
            _device.Set(propertyId, Convert.ToInt32(value));
            _device.Raise(this, () => PropertyChanged?.Invoke(this, PropertyEventID.PropertyChanged, propertyId, 0));
        }

        /// <summary>
        /// inParam is ignored here too.
        /// </summary>
        public int GetInt32Setting(PropertyID propertyId, int inParam = 0) => _device.Get(propertyId);

        public CameraValue[] GetSettingsList(PropertyID propertyId)
        {
            var values = propertyId switch
            {
                PropertyID.Tv => TvValues.Values,
                PropertyID.Av => AvValues.Values,
                PropertyID.ISOSpeed => ISOValues.Values,
                _ => throw new ArgumentException($"No list of values for {propertyId}")
            };
            return values.ToArray();
        }

        /// <summary>
        /// Ignores both values; the real wrapper passes the computer's free space to the camera,
        /// which the camera needs before it will save shots to the computer.
        /// </summary>
        public void SetCapacity(int bytesPerSector, int numberOfFreeClusters)
        {
        }

        /// <summary>Presses the shutter and returns; the files come as DownloadReady, a refusal to ErrorHandler.</summary>
        public void TakePhotoShutterAsync()
        {
            var exposure = _device.StartExposure();
            if (exposure == null)
            {
                _device.Raise(this, () => ErrorHandler.ReportNonSevere(this, ErrorCode.DeviceBusy));
                return;
            }

            var files = _device.ShotFiles();
            Task.Delay(exposure.Value).ContinueWith(_ =>
            {
                foreach (var file in files)
                {
                    _device.Raise(this, () =>
                    {
                        // The real wrapper passes the directory item's handle here; this one
                        // always passes IntPtr.Zero.
                        ObjectChanged?.Invoke(this, ObjectEventID.DirItemRequestTransfer, IntPtr.Zero);
                        DownloadReady?.Invoke(this, file);
                    });
                }
            });
        }

        public void StartLiveView()
        {
            IsLiveViewOn = true;
            Task.Run(async () =>
            {
                for (var frame = 1; IsLiveViewOn; frame++)
                {
                    await Task.Delay(60);
                    var jpeg = CameraFrames.Draw($"{DeviceName} live view {frame}", ".jpg", 320, 240);
                    _device.Raise(this, () => LiveViewUpdated?.Invoke(this, new MemoryStream(jpeg)));
                }
            });
        }

        /// <summary>
        /// LVOff is ignored and live view just stops, whereas the real wrapper, given false, leaves
        /// the camera's own live view output on.
        /// </summary>
        public void StopLiveView(bool LVOff = true) => IsLiveViewOn = false;

        public Stream DownloadFile(DownloadInfo downloadInfo) => new MemoryStream(downloadInfo.Data, false);

        public void Dispose()
        {
            IsLiveViewOn = false;
            _device.CloseSession(this);
        }

        internal void OnShutdown()
        {
            StateChanged?.Invoke(this, StateEventID.Shutdown, 0);
            CameraHasShutdown?.Invoke(this);
        }
    }
}

namespace Stubs
{
    using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base;

    /// <summary>The one camera that the legacy wrapper stand-in presents; Disconnect() unplugs it.</summary>
    public sealed class CanonLegacyCamera
    {
        private readonly Dictionary<PropertyID, int> _values = new Dictionary<PropertyID, int>
        {
            [PropertyID.Tv] = 0x70, [PropertyID.Av] = 0x30, [PropertyID.ISOSpeed] = 0x58,
            [PropertyID.ImageQuality] = (int)ImageQuality.LargeJpegFine, [PropertyID.SaveTo] = (int)SaveTo.Camera,
            [PropertyID.FocusInfo] = 0,
        };

        private Task _events = Task.CompletedTask;
        private DateTime _busyUntil;
        private int _fileNumber;

        internal static CanonLegacyCamera Attached { get; private set; }

        internal string Name => "Canon EOS Legacy Stand-in";
        internal long Id => 1;
        internal Camera Session { get; set; }

        public static void Disconnect()
        {
            var device = Attached;
            Attached = null;
            var session = device?.Session;
            if (session != null)
            {
                device.Raise(session, session.OnShutdown);
            }
        }

        internal static void Attach() => Attached ??= new CanonLegacyCamera();

        internal void CloseSession(Camera camera)
        {
            if (Session == camera)
            {
                Session = null;
            }
        }

        internal int Get(PropertyID propertyId)
        {
            lock (_values)
            {
                return _values.TryGetValue(propertyId, out var value) ? value : throw new ArgumentException($"{propertyId} is not available");
            }
        }

        internal void Set(PropertyID propertyId, int value)
        {
            var valid = propertyId switch
            {
                PropertyID.Tv => TvValues.Values.Contains(new CameraValue(value, null)),
                PropertyID.Av => AvValues.Values.Contains(new CameraValue(value, null)),
                PropertyID.ISOSpeed => ISOValues.Values.Contains(new CameraValue(value, null)),
                PropertyID.ImageQuality => Enum.IsDefined(typeof(ImageQuality), value),
                PropertyID.SaveTo => Enum.IsDefined(typeof(SaveTo), value),
                _ => false
            };
            lock (_values)
            {
                _values[propertyId] = valid ? value : throw new ArgumentException($"Camera refused {propertyId} = {value} ({ErrorCode.InvalidParameter})");
            }
        }

        /// <summary>The exposure time, or null while the camera is still busy with the last one.</summary>
        internal TimeSpan? StartExposure()
        {
            lock (_values)
            {
                if (DateTime.UtcNow < _busyUntil)
                {
                    return null;
                }

                var exposure = TvValues.Exposure(_values[PropertyID.Tv]);
                _busyUntil = DateTime.UtcNow + exposure;
                return exposure;
            }
        }

        /// <summary>The files of one shot in the set quality, as far as they go to the computer.</summary>
        internal List<DownloadInfo> ShotFiles()
        {
            lock (_values)
            {
                var files = new List<DownloadInfo>();
                if ((_values[PropertyID.SaveTo] & (int)SaveTo.Host) == 0)
                {
                    return files;
                }

                var quality = ((ImageQuality)_values[PropertyID.ImageQuality]).ToString();
                var label = $"{Name} Tv {TvValues.GetValue(_values[PropertyID.Tv])} Av {AvValues.GetValue(_values[PropertyID.Av])} ISO {ISOValues.GetValue(_values[PropertyID.ISOSpeed])}";
                var number = ++_fileNumber;
                // CRaw, MRaw and SCaw (sic) name the RAW part.
                if (quality.IndexOf("aw", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    files.Add(new DownloadInfo($"IMG_{number:D4}.CR2", true, CameraFrames.Draw(label, "raw")));
                }

                if (quality.Contains("Jpeg"))
                {
                    files.Add(new DownloadInfo($"IMG_{number:D4}.JPG", false, CameraFrames.Draw(label, ".jpg")));
                }

                return files;
            }
        }

        /// <summary>Events reach the program in order, off the caller's thread; a handler's failure is a severe error.</summary>
        internal void Raise(Camera camera, Action callback)
        {
            lock (_values)
            {
                _events = _events.ContinueWith(_ =>
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception exception)
                    {
                        ErrorHandler.ReportSevere(camera, exception);
                    }
                }, TaskScheduler.Default);
            }
        }
    }
}
