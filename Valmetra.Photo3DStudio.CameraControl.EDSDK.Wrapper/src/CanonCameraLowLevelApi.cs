/*
 * Wraps one Canon EDSDK camera handle: every native call goes through the injected camera
 * dispatcher, while native callbacks are logged and their work is handed to an async event queue
 * or the thread pool. Initialize must run first; it reads device info, opens the session and
 * registers the object, property and state handlers, then switches live view off. Live view
 * follows the camera's own EvfOutputDevice property event: when the output becomes PC, a
 * background worker downloads frames and publishes them on LiveViewUpdated until a flag is
 * cleared. New or transfer-requested files surface through DownloadReady and are pulled with
 * DownloadFile. Dispose stops the worker, then unregisters the handlers, closes the session and
 * releases the camera pointer.
 */
#region

using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper.Helpers;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Serilog;
using SerilogTimings;
using StandaloneDispatcher.Interfaces;

#pragma warning disable 1591

#endregion

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper
{
    public class CanonCameraLowLevelApi : IDisposableExtended
    {
        #region Fields

        /// <summary>
        /// All native EDSDK calls in this class run through this dispatcher's InvokeAsync,
        /// including frame and file downloads.
        /// </summary>
        private readonly IDispatcher _cameraDispatcher;
        /// <summary>
        /// Receives the work of object and property callbacks via DispatchEvent, so those native
        /// callbacks return without waiting on it.
        /// </summary>
        private readonly AsyncSerialQueue _eventDispatcher;
        /// <summary>
        /// Camera reference passed to every native call and as the callback context; it is released
        /// in DisposeAsyncPart.
        /// </summary>
        public readonly IntPtr CameraPtr;
        /// <summary>
        /// The four callback delegates are held in fields so they stay reachable for as long as
        /// native code may call them; delegates created inline at registration could be reclaimed
        /// by the garbage collector while still registered.
        /// </summary>
        private readonly CanonNative.EdsObjectEventHandler _edsObjectEventHandler;
        private readonly CanonNative.EdsPropertyEventHandler _edsPropertyEventHandler;
        private readonly CanonNative.EdsStateEventHandler _edsStateEventHandler;
        private readonly CanonNative.EdsProgressCallback _edsProgressCallback;
        /// <summary>
        /// Set when the camera reports a Shutdown state event; DisposeAsyncPart then skips closing
        /// the session.
        /// </summary>
        private bool _hasShutdown;
        private CanonNative.EdsDeviceInfo _deviceInfo;
        /// <summary>
        /// The LiveViewWorker task, if one was started; it is replaced but never reset to null, so
        /// StopLiveView and Dispose may await a task that has already finished.
        /// </summary>
        private Task _liveViewTask;
        /// <summary>
        /// Loop condition of LiveViewWorker; cleared by the property handler when the output leaves
        /// PC, and by Dispose.
        /// </summary>
        private bool _keepLiveViewAlive;
        private readonly Subject<Stream> _liveViewSubject;

        #endregion

        #region Constructors

        public CanonCameraLowLevelApi(IDispatcher cameraDispatcher, IntPtr cameraPtr)
        {
            CameraPtr = cameraPtr;
            _cameraDispatcher = cameraDispatcher;
            _edsObjectEventHandler = InObjectEventHandler;
            _edsPropertyEventHandler = InPropertyEventHandler;
            _edsStateEventHandler = InStateEventHandler;
            _edsProgressCallback = InProgressCallback;
            _eventDispatcher = new AsyncSerialQueue();
            _liveViewSubject = new Subject<Stream>();
        }

        #endregion

        #region Events

        /// <summary>
        /// PropertyChanged is raised from the event queue after every property event; DownloadReady
        /// is raised for created or transfer-requested directory items.
        /// </summary>
        public event AsyncTypedEventHandler<CanonCameraLowLevelApi, CanonNativeEnums.PropertyType> PropertyChanged;
        public event AsyncTypedEventHandler<CanonCameraLowLevelApi, DownloadInfo> DownloadReady;

        #endregion

        #region Propertie

        public IObservable<Stream> LiveViewUpdated => _liveViewSubject;
        public string DeviceName => _deviceInfo.szDeviceDescription;
        public string PortName => _deviceInfo.szPortName;
        /// <summary>
        /// Becomes true only when the EvfOutputDevice property event reports PC, not when
        /// StartLiveView returns.
        /// </summary>
        public bool IsLiveViewOn { get; private set; }
        #endregion

        #region pub+

        /// <summary>
        /// Sets up the session and event handlers, so it must run before any other call; live view
        /// is then forced off, leaving EvfOutputDevice at 0 whatever it was before.
        /// </summary>
        public async Task Initialize()
        {
            Log.Information("Started camera initialization");

            await _cameraDispatcher.InvokeAsync(InitializeInternal).ConfigureAwait(false);

            await StopLiveView(true).ConfigureAwait(false);

            Log.Information("Finished camera initialization");
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch block below observe an
        /// AccessViolationException raised in native code, which would otherwise not be delivered
        /// to managed handlers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void InitializeInternal()
        {
            try
            {
                // Device info is read first; DeviceName and PortName return its fields, and
                // DispatchEvent's error log uses DeviceName.
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsGetDeviceInfo(CameraPtr, out _deviceInfo),
                    nameof(InitializeInternal));
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsOpenSession(CameraPtr), 
                    nameof(InitializeInternal));
                // Each handler receives CameraPtr as its context argument; the handlers themselves
                // do not read it.
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsSetObjectEventHandler(CameraPtr, (uint) CanonNativeEnums.ObjectEvent.All,
                        _edsObjectEventHandler, CameraPtr), nameof(InitializeInternal));
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsSetPropertyEventHandler(CameraPtr, (uint) CanonNativeEnums.PropertyEvent.All,
                        _edsPropertyEventHandler, CameraPtr), nameof(InitializeInternal));
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsSetCameraStateEventHandler(CameraPtr, (uint) CanonNativeEnums.StateEvent.All,
                        _edsStateEventHandler, CameraPtr), nameof(InitializeInternal));
            }
            catch (AccessViolationException exception)
            {
                Log.Error(exception,
                    "Canon EDSDK thrown corrupted state exception during camera initialization, attempting to continue");
                // The access violation is logged and then rethrown wrapped in an
                // AggregateException.
                throw new AggregateException(exception);
            }
        }

        /// <summary>
        /// Presses the shutter fully and then releases it, as two commands sent in order on the
        /// camera dispatcher; it returns once both are sent and does not wait for a file.
        /// </summary>
        public async Task Capture()
        {
            await SendCommand(CanonNativeEnums.Command.PressShutterButton,
                (int) CanonNativeEnums.ShutterButtonParameter.CompletelyNonrelease).ConfigureAwait(false);

            await SendCommand(CanonNativeEnums.Command.PressShutterButton,
                (int) CanonNativeEnums.ShutterButtonParameter.CompletelyReleased).ConfigureAwait(false);
        }

        /// <summary>
        /// Half-presses for autofocus and then releases, in the same two-step pattern as Capture.
        /// </summary>
        public async Task TriggerAf()
        {
            await SendCommand(CanonNativeEnums.Command.PressShutterButton,
                (int) CanonNativeEnums.ShutterButtonParameter.NormalAutoFocus).ConfigureAwait(false);

            await SendCommand(CanonNativeEnums.Command.PressShutterButton,
                (int) CanonNativeEnums.ShutterButtonParameter.CompletelyReleased).ConfigureAwait(false);
        }

        public async Task SetCapacity(int bytesPerSector, int numberOfFreeClusters)
        {
            await _cameraDispatcher.InvokeAsync(() =>
            {
                // The counts are passed through as given, with Reset fixed to 1; no check is made
                // on them.
                CanonNative.EdsCapacity edsCapacity = new CanonNative.EdsCapacity
                {
                    BytesPerSector = bytesPerSector,
                    NumberOfFreeClusters = numberOfFreeClusters,
                    Reset = 1
                };
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsSetCapacity(CameraPtr, edsCapacity),
                    nameof(SetCapacity));
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the camera for the property's data type and size, then writes value using that
        /// size; the type is only logged, and the size comes from the camera, not from value.
        /// </summary>
        public Task SetSetting(CanonNativeEnums.PropertyType property, object value, int inParam = 0)
        {
            return _cameraDispatcher.InvokeAsync(() =>
            {
                // Get the size of the property to be set
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsGetPropertySize(CameraPtr, (uint) property, inParam, out CanonNative.EdsDataType type,
                        out int size), nameof(SetSetting));
                Log.Information("Setting property {Property} of type {Type} to value {Value}", property, type, value);
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsSetPropertyData(CameraPtr, (uint) property, inParam, size, value),
                    nameof(SetSetting));
            });
        }

        /// <summary>
        /// Validates its input, then downloads on the camera dispatcher; the item reference in
        /// downloadInfo is released by the end of this call, so each DownloadInfo is downloaded
        /// once.
        /// </summary>
        public async Task<Stream> DownloadFile(DownloadInfo downloadInfo)
        {
            this.ThrowIfDisposed();
            if (downloadInfo == null)
            {
                throw new ArgumentNullException(nameof(downloadInfo));
            }
            return await DownloadToStream(downloadInfo).ConfigureAwait(false);
        }

        public async Task StartLiveView()
        {
            this.ThrowIfDisposed();
            // Throws if a previous PC output event already turned live view on. Otherwise it only
            // sets EvfOutputDevice to PC; InPropertyEventHandler starts the worker when the camera
            // reports that change.
            if (IsLiveViewOn)
            {
                throw new InvalidOperationException("Live view is already on");
            }

            if (!IsLiveViewOn)
            {
                await SetSetting(CanonNativeEnums.PropertyType.EvfOutputDevice,
                    (uint) CanonNativeEnums.EvfOutputDevice.PC).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// With disableOnCamera true it writes 0 to EvfOutputDevice; with false it sends live view
        /// to the camera's TftLcd output instead. It then waits for the worker, which ends once the
        /// resulting property event clears _keepLiveViewAlive.
        /// </summary>
        public async Task StopLiveView(bool disableOnCamera = true)
        {
            this.ThrowIfDisposed();
            // Set the output device for the live view image
            if (disableOnCamera)
            {
                await SetSetting(CanonNativeEnums.PropertyType.EvfOutputDevice, 0)
                    .ConfigureAwait(false);
            }
            else
            {
                await SetSetting(CanonNativeEnums.PropertyType.EvfOutputDevice,
                        (uint) CanonNativeEnums.EvfOutputDevice.TftLcd)
                    .ConfigureAwait(false);
            }

            if (_liveViewTask != null)
            {
                await _liveViewTask.ConfigureAwait(false);
            }
        }

        public async Task<uint> GetEvfOutputDevice()
        {
            var value = await GetUInt32Setting(CanonNativeEnums.PropertyType.EvfOutputDevice).ConfigureAwait(false);
            // Clears the top bit so the result can be compared with plain EvfOutputDevice values;
            // for example 0x80000002 becomes 0x00000002, while 0x00000002 is returned unchanged.
            if ((value & 0x80000000u) != 0)
            {
                value -= 0x80000000u;
            }
            return value;
        }
        #endregion

        #region Command

        /// <summary>
        /// Checks disposal and logs before queuing; the native call and its return-code check run
        /// on the camera dispatcher.
        /// </summary>
        private async Task SendCommand(CanonNativeEnums.Command command, int inParam = 0)
        {
            this.ThrowIfDisposed();
            Log.Information("Sending camera command {Command} with parameter {Param}", command, inParam);
            await _cameraDispatcher.InvokeAsync(() =>
            {
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsSendCommand(CameraPtr, (uint) command, inParam),
                    nameof(SendCommand));
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The whole download, including buffer allocation, runs on the camera dispatcher; the
        /// Operation logs its duration and either completion or the exception, which is then
        /// rethrown.
        /// </summary>
        private async Task<Stream> DownloadToStream(DownloadInfo downloadInfo)
        {
            return await _cameraDispatcher.InvokeAsync(() =>
            {
                using (Operation op = Operation.Begin(
                    "Canon downloading image {@DownloadInfo} from camera to stream", downloadInfo))
                {
                    try
                    {
                        // The buffer is sized to the reported file size up front; Position is
                        // reset afterwards so consumers read from the first byte.
                        SDKStream stream = new SDKStream(Convert.ToInt64(downloadInfo.Size));

                        DownloadData(downloadInfo, stream.Reference);
                        stream.Position = 0;

                        op.Complete();
                        return stream;
                    }
                    catch (Exception exception)
                    {
                        op.SetException(exception);
                        throw;
                    }
                }
            }).ConfigureAwait(false);
        }

        private void DownloadData(DownloadInfo downloadInfo, IntPtr stream)
        {
            // The finally block signals completion and releases the item reference even when
            // setting the callback or downloading fails.
            try
            {
                // Create a download progress state object with an associated progress handler function (if this is left unset, progress will not be updated)
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsSetProgressCallback(stream, _edsProgressCallback,
                        CanonNative.EdsProgressOption.Periodically, downloadInfo.Reference), nameof(DownloadData));
                // The file is downloaded and written to the file stream from the pointer to the reference is passed
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsDownload(downloadInfo.Reference, downloadInfo.Size, stream),
                    nameof(DownloadData));
            }
            finally
            {
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsDownloadComplete(downloadInfo.Reference),
                    nameof(DownloadData));
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsRelease(downloadInfo.Reference),
                    nameof(DownloadData));
            }
        }
        #endregion

        #region Live View

        /// <summary>
        /// Each pass creates an empty SDK stream, wraps it in an EVF image reference, downloads a
        /// frame into it, publishes the stream and then waits. The loop exits when
        /// _keepLiveViewAlive is cleared or the object is disposed.
        /// </summary>
        private async Task LiveViewWorker()
        {
            while (_keepLiveViewAlive && !IsDisposed)
            {
                bool success = false;
                SDKStream stream = await _cameraDispatcher.InvokeAsync(() => new SDKStream(0L));
                await _cameraDispatcher.InvokeAsync(() =>
                {
                    var result = CanonNativeEnums.ConvertReturnValue(
                        CanonNative.EdsCreateEvfImageRef(stream.Reference, out IntPtr evfImageRef));
                    if (result == CanonNativeEnums.ReturnValue.Success)
                    {
                        result = CanonNativeEnums.ConvertReturnValue(
                            CanonNative.EdsDownloadEvfImage(CameraPtr, evfImageRef));
                    }
                    CanonNative.EdsRelease(evfImageRef);
                    // ObjectNotReady ends this iteration quietly. Any other failure is thrown from
                    // the dispatcher call and stops the worker.
                    if (result == CanonNativeEnums.ReturnValue.ObjectNotReady)
                    {
                        // If the camera is not yet ready to download the next frame, we will ignore the error
                        return;
                    }
                    ReturnValueHandler.CheckReturnValue(result,nameof(LiveViewWorker));
                    success = true;
                }).ConfigureAwait(false);
                // The stream is published even when success is false, so on ObjectNotReady
                // subscribers receive the empty stream; every pass publishes a new stream object.
                _liveViewSubject.OnNext(stream);

                // Integer division gives 62 ms between frames, roughly 16 frames per second before
                // download time is added.
                const int frameDelay = 1000 / 16;
                Log.Information(success ? "Captured a live view frame" : "Could not capture a live view frame");
                await Task.Delay(frameDelay).ConfigureAwait(false);
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Returns 0 at once and moves the work to the thread pool, so Dispose, which blocks on
        /// other tasks, does not run inside the native callback. Only a Shutdown event acts: it
        /// marks the camera as shut down and disposes this object.
        /// </summary>
        private uint InStateEventHandler(uint inevent, uint inparameter, IntPtr incontext)
        {
            _ = Task.Run(() =>
            {
                Log.Information("Camera state changed event {Event} {Parameter:x8}",
                    CanonNativeEnums.ConvertStateEvent(inevent), inparameter);
                if ((CanonNativeEnums.StateEvent) inevent != CanonNativeEnums.StateEvent.Shutdown)
                {
                    return;
                }
                _hasShutdown = true;
                Dispose();
            });

            return 0;
        }

        /// <summary>
        /// Maps the event, then queues its handling. DirItemCreated and DirItemRequestTransfer both
        /// raise DownloadReady with inref wrapped in a DownloadInfo, and the other listed events
        /// are ignored; an unlisted value throws inside the queued action, where DispatchEvent logs
        /// it.
        /// </summary>
        private uint InObjectEventHandler(uint inevent, IntPtr inref, IntPtr incontext)
        {
            CanonNativeEnums.ObjectEvent eventType = CanonNativeEnums.ConvertObjectEvent(inevent);

            Log.Information("Object event {Event} {Ref:x8}", eventType, inref);

            DispatchEvent(async () =>
            {
                switch (eventType)
                {
                    case CanonNativeEnums.ObjectEvent.DirItemCreated:
                        await DownloadReady.InvokeAsync(this, new DownloadInfo(inref));
                        break;
                    case CanonNativeEnums.ObjectEvent.DirItemRequestTransfer:
                        await DownloadReady.InvokeAsync(this, new DownloadInfo(inref));
                        break;
                    case CanonNativeEnums.ObjectEvent.All:
                    case CanonNativeEnums.ObjectEvent.VolumeInfoChanged:
                    case CanonNativeEnums.ObjectEvent.VolumeUpdateItems:
                    case CanonNativeEnums.ObjectEvent.FolderUpdateItems:
                    case CanonNativeEnums.ObjectEvent.DirItemRemoved:
                    case CanonNativeEnums.ObjectEvent.DirItemInfoChanged:
                    case CanonNativeEnums.ObjectEvent.DirItemContentChanged:
                    case CanonNativeEnums.ObjectEvent.DirItemRequestTransferDT:
                    case CanonNativeEnums.ObjectEvent.DirItemCancelTransferDT:
                    case CanonNativeEnums.ObjectEvent.VolumeAdded:
                    case CanonNativeEnums.ObjectEvent.VolumeRemoved:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }, nameof(InObjectEventHandler));

            return 0;
        }

        /// <summary>
        /// For EvfOutputDevice changes it rereads the property. PC starts a new LiveViewWorker and
        /// marks live view on; any other value clears the loop flag, so the running worker exits at
        /// its next loop check. PropertyChanged is raised afterwards for every property,
        /// EvfOutputDevice included.
        /// </summary>
        private uint InPropertyEventHandler(uint inevent, uint inpropertyid, uint inparam, IntPtr incontext)
        {
            Log.Information("Camera property changed event {Event:x8} {PropertyId} {Param:x8}", inevent,
                CanonNativeEnums.ConvertPropertyType(inpropertyid),
                inparam);

            DispatchEvent(async () =>
            {
                CanonNativeEnums.PropertyType propId = CanonNativeEnums.ConvertPropertyType(inpropertyid);
                if (propId == CanonNativeEnums.PropertyType.EvfOutputDevice)
                {
                    var outputDevice = await GetEvfOutputDevice();
                    if (outputDevice == (uint) (CanonNativeEnums.EvfOutputDevice.PC))
                    {
                        if (_liveViewTask != null)
                        {
                            Log.Warning("Received live view output device update but live view thread is already running");
                        }
                        _keepLiveViewAlive = true;
                        IsLiveViewOn = true;
                        _liveViewTask = Task.Run(LiveViewWorker);
                    }
                    else
                    {
                        _keepLiveViewAlive = false;
                        IsLiveViewOn = false;
                    }
                }
                await PropertyChanged.InvokeAsync(this, propId);
            }, nameof(InPropertyEventHandler));
            return 0;
        }

        /// <summary>
        /// Progress is only logged; outcancel is left untouched, so downloads are not cancelled
        /// from here.
        /// </summary>
        private uint InProgressCallback(uint inpercent, IntPtr incontext, ref bool outcancel)
        {
            Log.Information("Canon download from camera progress {Percent}", inpercent);
            return 0;
        }

        /// <summary>
        /// Wraps the action so that any exception is logged with the camera name and the calling
        /// callback instead of escaping into the queue; callerMemberName defaults to the calling
        /// member's name through CallerMemberName.
        /// </summary>
        private void DispatchEvent(Func<Task> eventHandlingAction,
            [CallerMemberName] string callerMemberName = null)
        {
            _eventDispatcher.Enqueue(async () =>
            {
                try
                {
                    await eventHandlingAction();
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Error in Canon event handler for camera {CameraId} callback {CallbackName}",
                        DeviceName, callerMemberName);
                }
            });
        }
        #endregion
        /// <summary>
        /// Only the six exposure-related properties listed are accepted; any other ID throws
        /// ArgumentException before the camera is touched. The descriptor is filled on the camera
        /// dispatcher and returned after that call completes.
        /// </summary>
        public async Task<CanonNative.EdsPropertyDesc> GetSettingsList(CanonNativeEnums.PropertyType propId)
        {
            this.ThrowIfDisposed();
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            if (propId != CanonNativeEnums.PropertyType.AeModeSelect && propId != CanonNativeEnums.PropertyType.IsoSpeed &&
                propId != CanonNativeEnums.PropertyType.Av && propId != CanonNativeEnums.PropertyType.Tv &&
                propId != CanonNativeEnums.PropertyType.MeteringMode && propId != CanonNativeEnums.PropertyType.ExposureCompensation)
            {
                throw new ArgumentException($"Method cannot be used with Property ID {propId}");
            }
            CanonNative.EdsPropertyDesc result = new CanonNative.EdsPropertyDesc();
            await _cameraDispatcher.InvokeAsync(() =>
            {
                ReturnValueHandler.CheckReturnValue(CanonNative.EdsGetPropertyDesc(CameraPtr, (uint) propId, out result),
                    nameof(GetSettingsList));
            }).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Reads a 32-bit property on the camera dispatcher into the captured local, then logs the
        /// elapsed milliseconds and the value in hex.
        /// </summary>
        public async Task<uint> GetUInt32Setting(CanonNativeEnums.PropertyType propertyType, int inParam = 0)
        {
            this.ThrowIfDisposed();
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            uint value = 0;
            await _cameraDispatcher.InvokeAsync(() =>
            {
                ReturnValueHandler.CheckReturnValue(
                    CanonNative.EdsGetPropertyData(CameraPtr, (uint)propertyType, inParam, out value),
                    nameof(GetUInt32Setting));
            }).ConfigureAwait(false);
            Log.Information(
                "Getting value of property {PropertyType} took {Ms}, value is {Value:x8}",
                propertyType, sw.ElapsedMilliseconds, value);
            return value;
        }

        public event TypedEventHandler<IDisposableExtended> Disposed;

        #region Disposal

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Repeated calls return early because the flag is set first, and LiveViewWorker's loop
        /// also sees IsDisposed. The caller is blocked while the worker finishes and for up to 1000
        /// ms of native teardown.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            this.LogStartDisposing();

            // Stop the feedback
            _keepLiveViewAlive = false;
            // Waits synchronously for the worker; any exception from this wait is swallowed,
            // including when no worker was ever started.
            try
            {
                _liveViewTask.GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // no op
            }
            // Disposed after the wait above, once the worker is no longer publishing.
            _liveViewSubject.Dispose();

            // Native teardown runs on the thread pool; if it takes longer than 1000 ms an error is
            // logged and disposal finishes without it, leaving the task running.
            var task = Task.Run(DisposeAsyncPart);
            if (Task.WhenAny(task, Task.Delay(TimeSpan.FromMilliseconds(1000))).GetAwaiter().GetResult() != task)
            {
                Log.Error(
                    "Asynchronous part of CanonCameraLowLevelApi disposal took too long, attempting to continue");
            }

            this.LogFinishedDisposing();
            Disposed?.Invoke(this);
        }

        /// <summary>
        /// After a 250 ms pause, and on the camera dispatcher, it unregisters all three handlers by
        /// passing null, closes the session unless the camera already reported Shutdown, and then
        /// releases the camera reference.
        /// </summary>
        private async Task DisposeAsyncPart()
        {
            await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);
            await _cameraDispatcher.InvokeAsync(() =>
            {
                ReturnValueHandler.CheckReturnValueLogErrors(() =>
                    CanonNative.EdsSetObjectEventHandler(CameraPtr, (uint) CanonNativeEnums.ObjectEvent.All, null,
                        CameraPtr));
                ReturnValueHandler.CheckReturnValueLogErrors(() =>
                    CanonNative.EdsSetPropertyEventHandler(CameraPtr, (uint) CanonNativeEnums.PropertyEvent.All, null,
                        CameraPtr));
                ReturnValueHandler.CheckReturnValueLogErrors(() =>
                    CanonNative.EdsSetCameraStateEventHandler(CameraPtr, (uint) CanonNativeEnums.StateEvent.All, null,
                        CameraPtr));
                if (!_hasShutdown)
                {
                    ReturnValueHandler.CheckReturnValueLogErrors(() => CanonNative.EdsCloseSession(CameraPtr));
                }
                ReturnValueHandler.CheckReturnValueLogErrors(() => CanonNative.EdsRelease(CameraPtr));
            }).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Reads Record as a raw value and maps it through ConvertRecording.
        /// </summary>
        public async Task<CanonNativeEnums.Recording> GetRecordingStatus()
        {
            return CanonNativeEnums.ConvertRecording(await GetUInt32Setting(CanonNativeEnums.PropertyType.Record).ConfigureAwait(false));
        }

        /// <summary>
        /// SaveTo is set to the camera before Record is switched to Starting, as two separate
        /// dispatcher calls in that order.
        /// </summary>
        public async Task BeginRecordingVideo()
        {
            // Set the destination to memory card
            await SetSetting(CanonNativeEnums.PropertyType.SaveTo, (uint) CanonNativeEnums.DestinationSave.Camera).ConfigureAwait(false);
            // Set the recording button state to on
            await SetSetting(CanonNativeEnums.PropertyType.Record, (uint) CanonNativeEnums.Recording.Starting).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes only Record; SaveTo keeps the value set by BeginRecordingVideo.
        /// </summary>
        public async Task StopRecordingVideo()
        {
            // Set the recording button state to off
            await SetSetting(CanonNativeEnums.PropertyType.Record, (uint) CanonNativeEnums.Recording.Stopping).ConfigureAwait(false);
        }
    }
}
