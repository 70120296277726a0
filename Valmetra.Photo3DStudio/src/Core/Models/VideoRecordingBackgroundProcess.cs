/*
 * Records one turntable video and turns it into photo set images. It checks the shooting settings,
 * puts turntable, camera and crane into their shooting states, and spins the turntable past the
 * capture arc while rotation feedback starts and stops camera recording. It then splits the
 * downloaded video into frames that are imported into the photo set. Status moves from Starting to
 * Recording to Finishing. Feedback events drive these steps and run the camera calls on background
 * tasks, which report back to OnExecuteAsync through a TaskCompletionSource. The finally block
 * tries to leave each device's shooting state, logging failures rather than rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.Services;
using FluentAssertions;
using OneOf;
using OpenCvSharp;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.CraneControl.Extensions;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;
using SerilogTimings;

namespace Valmetra.Photo3DStudio.Core.Models
{
    /// <summary>
    /// Disposable because the run leaves a temporary video file in the project location.
    /// </summary>
    public class VideoRecordingBackgroundProcess : BackgroundProcessBase, IDisposable
    {
        /// <summary>
        /// The three parts sum to 1. Progress is 0.25 when recording begins, climbs to 0.75 as the
        /// arc is covered, and is set to 0.75 when finishing begins.
        /// </summary>
        private const double StartingProgressPart = 0.25;
        private const double RecordingProgressPart = 0.5;
        private const double FinishingProgressPart = 0.25;

        private readonly PhotoSet _photoSet;
        private readonly ICameraManagerService _cameraManagerService;
        private readonly ILanguageServiceExtended _languageService;
        private readonly IValmetraDevicesManagerService _devicesManagerService;
        private readonly ITurntableControlStateManager _turntableControlStateManager;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
        private readonly IProductCodeProviderService _productCodeProviderService;
        private readonly IExportBackgroundProcessRunnerService _exportBackgroundProcessRunnerService;
        private readonly IProjectsSavePointService _projectsSavePointService;
        private readonly IMessageService _messageService;
        private readonly ICraneControlStateManager _craneControlStateManager;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;
        /// <summary>
        /// Settled only by the background tasks: a failure in StartRecording, or the result or
        /// failure of StopRecording. OnExecuteAsync awaits it after the rotation.
        /// </summary>
        private readonly TaskCompletionSource<CameraVideo> _resultTcs;

        private CameraController _cameraController;
        private IVideoRecordingProvider _videoRecordingProvider;
        /// <summary>
        /// Read by RotateAsync, so it is assigned before the first rotation.
        /// </summary>
        private bool _shouldInverseRotation;
        /// <summary>
        /// Written by the feedback handler and by Start/StopRecording, then read by OnExecuteAsync
        /// once the rotation returns.
        /// </summary>
        private Status _status;
        /// <summary>
        /// Angular length of the capture arc; the assertions make it positive, which the progress
        /// division in the handler relies on.
        /// </summary>
        private double _deltaAngle;
        /// <summary>
        /// Null until OnExecuteAsync reaches the file step, so Dispose deletes nothing for runs
        /// that return earlier.
        /// </summary>
        private IFileInfo _tempVideoFile;
        private PhotoShootingSettingsGroup _photoShootingSettings;

        public VideoRecordingBackgroundProcess(
            PhotoSet photoSet,
            ICameraManagerService cameraManagerService,
            ILanguageServiceExtended languageService,
            IValmetraDevicesManagerService deviceManagerService,
            ITurntableControlStateManager turntableControlStateManager,
            ICraneControlStateManager craneControlStateManager,
            IPhotoSetContentManagerService photoSetContentManagerService,
            IProductCodeProviderService productCodeProviderService,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService,
            IProjectsSavePointService projectsSavePointService,
            IMessageService messageService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService,
            IProjectsLocationProviderService projectsLocationProviderService)
        {
            _photoSet = photoSet;
            _cameraManagerService = cameraManagerService;
            _languageService = languageService;
            _devicesManagerService = deviceManagerService;
            _turntableControlStateManager = turntableControlStateManager;
            _craneControlStateManager = craneControlStateManager;
            _photoSetContentManagerService = photoSetContentManagerService;
            _productCodeProviderService = productCodeProviderService;
            _exportBackgroundProcessRunnerService = exportBackgroundProcessRunnerService;
            _projectsSavePointService = projectsSavePointService;
            _messageService = messageService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _projectsLocationProviderService = projectsLocationProviderService;

            _resultTcs = new TaskCompletionSource<CameraVideo>();

            _status = Status.Starting;
        }

        ~VideoRecordingBackgroundProcess()
        {
            Dispose();
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            try
            {
                // Errors are logged and not rethrown, so a failed delete cannot escape Dispose,
                // including when the finalizer calls it.
                _tempVideoFile?.DeleteIfExists();
                GC.SuppressFinalize(this);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while deleting temporary video import directory");
            }
        }

        protected override async Task OnExecuteAsync()
        {
            try
            {
                Log.Information("Started recording video");

                CurrentStatus = _languageService.GetString("Starting video recording");

                // Read once here; the feedback handler and the frame import both use this same
                // instance.
                _photoShootingSettings = _photoSet.Project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();

                var turnTableApi = _devicesManagerService.TurnTableApi;
                var craneApi = _devicesManagerService.CraneApi;

                // Each early return still runs the finally block, which exits any shooting states
                // already entered.
                if (_cameraManagerService.Cameras.Count > 1)
                {
                    await _messageService.ShowErrorAsync("Multi-row video recording is not implemented yet.")
                        .ConfigureAwait(false);
                    return;
                }

                _cameraController = _cameraManagerService.Cameras.Items.Single();

                // FluentAssertions throws on a violation. Example: first 10 and last 350 pass;
                // first 350 and last 10 fail, because first must be strictly below last.
                _photoShootingSettings.FirstPhotoPositionDegrees.Should().BeInRange(0, 360);
                _photoShootingSettings.LastPhotoPositionDegrees.Should().BeInRange(0, 360);
                _photoShootingSettings.FirstPhotoPositionDegrees.Should()
                    .BeLessThan(_photoShootingSettings.LastPhotoPositionDegrees);
                _photoShootingSettings.LowCranePositionDegrees.Should().BeInRange(0, 90);
                _photoShootingSettings.HighCranePositionDegrees.Should().BeInRange(0, 90);
                _photoShootingSettings.LowCranePositionDegrees.Should()
                    .BeLessOrEqualTo(_photoShootingSettings.HighCranePositionDegrees);

                // Entered before the remaining capability checks, so those checks' early returns
                // depend on the finally block to restore the devices.
                await _turntableControlStateManager.EnterPhotoShootingStateAsync().ConfigureAwait(false);
                await _cameraController.EnterPhotoShootingStateAsync().ConfigureAwait(false);

                if (_photoShootingSettings.PhotosCountY > 1)
                {
                    await _messageService.ShowErrorAsync("Multi-row video recording is not implemented yet.")
                        .ConfigureAwait(false);
                    return;
                }

                if (craneApi != null)
                {
                    _craneControlStateManager.EnterPhotoShootingStateAsync();
                }
                else
                {
                    if (_photoShootingSettings.PhotosCountY > 1)
                    {
                        throw new InvalidOperationException(_languageService.CurrentCatalog.GetString(
                            "Vertical frames count is set to {0} but Valmetra crane is not connected. Please connect the crane to perform photo shooting or set vertical frames count to one in order to shoot single horizontal row.",
                            _photoShootingSettings.PhotosCountY));
                    }
                }

                // Rotation feedback is required because recording starts and stops on angle
                // notifications, not on a timer.
                var rotationFeedbackProvider = turnTableApi.GetComponent<IRotationFeedbackProvider>();

                if (rotationFeedbackProvider is null)
                {
                    await _messageService
                        .ShowErrorAsync(
                            _languageService.GetString(
                                "Unable to record video: turntable doesn't support rotation feedback"))
                        .ConfigureAwait(false);
                    return;
                }

                _videoRecordingProvider = _cameraController.CameraApi.GetComponent<IVideoRecordingProvider>();

                if (_videoRecordingProvider is null)
                {
                    await _messageService.ShowErrorAsync(_languageService.GetString("Camera does not support video recording"))
                        .ConfigureAwait(false);
                    return;
                }

                // Any status other than Ready stops the run here, before the turntable moves.
                var cameraRecordingStatus = await _videoRecordingProvider.GetStatus().ConfigureAwait(false);

                if (cameraRecordingStatus != VideoRecordingStatus.Ready)
                {
                    await _messageService.ShowErrorAsync(
                            _languageService.GetString(
                                "Camera is not ready to begin video recording. Please ensure that camera is in video mode."))
                        .ConfigureAwait(false);
                    return;
                }

                _shouldInverseRotation = _photoShootingSettings.ReverseRotation;

                // A leftover file from an earlier run is removed so ImportVideoAsync writes into a
                // fresh file.
                _tempVideoFile = _projectsLocationProviderService.GetProjectFile(_photoSet.Project.Location, "temp.mov");
                if (_tempVideoFile.Exists)
                {
                    _tempVideoFile.Delete();
                }

                // A false result ends the run with no message from this class.
                var productCodeProvidedSuccessfully = await _productCodeProviderService
                    .RequestProductCode(_photoSet.Project).ConfigureAwait(false);

                if (!productCodeProvidedSuccessfully)
                {
                    return;
                }

                if (craneApi != null && _photoShootingSettings.PhotosCountY > 1)
                {
                    // SerilogTimings logs the operation as completed only if Complete runs; if
                    // MoveToAngle throws, disposal logs it as abandoned.
                    using (var operation = Operation
                        .Begin("Moving crane arm to initial angle {Angle}",
                            _photoShootingSettings.LowCranePositionDegrees))
                    {
                        await craneApi.GetComponent<ICraneMovementProvider>()
                            .MoveToAngle(_photoShootingSettings.LowCranePositionDegrees).ConfigureAwait(false);
                        operation.Complete();
                    }
                }

                // Example: first 10 and last 350 give an arc of 340.
                _deltaAngle = _photoShootingSettings.LastPhotoPositionDegrees -
                    _photoShootingSettings.FirstPhotoPositionDegrees;
                // Rotations are relative. With first 10 and offset 20 this turns by −10, so the
                // table is 20 degrees short of the first position when the capture rotation
                // begins.
                await RotateAsync(_photoShootingSettings.FirstPhotoPositionDegrees -
                              _photoShootingSettings.VideoAccelerationOffset).ConfigureAwait(false);

                // One notification per degree, so recording starts and stops to within about one
                // degree.
                await rotationFeedbackProvider.SetDegreesPerNotify(1.0).ConfigureAwait(false);

                CurrentStatus = _languageService.GetString("Recording video");
                Progress = StartingProgressPart;

                // Subscribed only for the capture rotation; the finally block unsubscribes even if
                // RotateDegrees throws, so no later notification reaches the handler.
                rotationFeedbackProvider.CurrentDegreesNotifyReceived += OnCurrentDegreesNotifyReceived;
                try
                {
                    // Continuing the example: 340 + 2 × 20 = 380, moving from −10 to 370, which is
                    // the last position plus the offset.
                    await RotateAsync(_deltaAngle + _photoShootingSettings.VideoAccelerationOffset * 2).ConfigureAwait(false);
                }
                finally
                {
                    rotationFeedbackProvider.CurrentDegreesNotifyReceived -= OnCurrentDegreesNotifyReceived;
                }

                // Still Recording means the end threshold was never crossed, so recording is
                // stopped here. Finishing means the handler already stopped it. Starting means
                // recording never began and the tcs would never settle, so the run throws instead
                // of waiting.
                if (_status == Status.Recording)
                {
                    StopRecording();
                }
                else if (_status == Status.Starting)
                {
                    throw new InvalidOperationException("Video recording did not start during the turntable rotation.");
                }

                CurrentStatus = _languageService.GetString("Finishing");
                Progress = StartingProgressPart + RecordingProgressPart;
                // C# % keeps the sign of the dividend: −(350 + 20) % 360 = −10, taking 370 back to
                // 360, the starting point. The task is awaited only after the import, so the
                // turntable returns while frames are processed.
                var rotateBackTask = RotateAsync((-(_photoShootingSettings.LastPhotoPositionDegrees + _photoShootingSettings.VideoAccelerationOffset)) % 360);

                // Recording has started by this point, so _resultTcs is settled by one of the
                // background start or stop tasks.
                var video = await _resultTcs.Task.ConfigureAwait(false);

                await ImportVideoAsync(video).ConfigureAwait(false);

                await rotateBackTask.ConfigureAwait(false);

                // Saved before autosave exports run, so the exports see the imported frames.
                await _projectsSavePointService.SaveAllProjects().ConfigureAwait(false);

                Progress = 100;

                var autoSaveSettings = _photoSet.Project.Settings.GetSettingsGroup<AutoSaveSettingsGroup>();

                if (autoSaveSettings.ExportProfiles.Count > 0)
                {
                    Log.Information("Starting autosave");
                    // Profiles export one after another, in list order.
                    foreach (var exportProfile in autoSaveSettings.ExportProfiles)
                    {
                        Log.Information("Performing autosave for profile of type {ExportProfileType}",
                            exportProfile.GetType());
                        await _exportBackgroundProcessRunnerService.RunExport(_photoSet.Project, exportProfile)
                            .ConfigureAwait(false);
                    }

                    Log.Information("Finished autosave");
                }
            }
            finally
            {
                // Each device exit has its own try block, so a failure on one still lets the
                // others leave their shooting state.
                try
                {
                    if (_cameraController != null && !_cameraController.IsDisposed &&
                        _cameraController.CanExitPhotoShootingState())
                    {
                        await _cameraController.ExitPhotoShootingStateAsync().ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to exit camera PhotoShootingState.");
                }

                try
                {
                    if (_turntableControlStateManager.CanExitPhotoShootingState())
                    {
                        _turntableControlStateManager.ExitPhotoShootingState();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to exit turntable PhotoShootingState");
                }

                try
                {
                    if (_craneControlStateManager.CanExitPhotoShootingState())
                    {
                        _craneControlStateManager.ExitPhotoShootingState();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to exit crane PhotoShootingState");
                }
            }
        }

        /// <summary>
        /// Notified degrees are treated as measured from the start of the capture rotation, so
        /// subtracting the offset gives 0 at the first position. Example with offset 20 and start
        /// compensation 2: degrees 18 give −2, and −2 + 2 ≥ 0 starts recording.
        /// </summary>
        private void OnCurrentDegreesNotifyReceived(IRotationFeedbackProvider sender, double degrees)
        {
            var currentAngle = degrees - _photoShootingSettings.VideoAccelerationOffset;
            switch (_status)
            {
                case Status.Starting:
                    if (currentAngle + _photoShootingSettings.VideoStartCompensationAngle >= 0)
                    {
                        StartRecording();
                    }
                    
                    break;
                case Status.Recording:
                    // Example: arc 340 and angle 170 give 0.25 + 0.5 × 170 / 340 = 0.5.
                    Progress = StartingProgressPart + RecordingProgressPart * currentAngle / _deltaAngle;
                    
                    // Example: arc 340 and end compensation 3 stop recording at the first
                    // notification above 337, which is 338.
                    if (currentAngle + _photoShootingSettings.VideoEndCompensationAngle > _deltaAngle)
                    {
                        StopRecording();
                    }
                    
                    break;
                case Status.Finishing:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The status changes before the background call, so later notifications in the same
        /// rotation cannot start recording twice. A successful start leaves the tcs unset for
        /// StopRecording to settle.
        /// </summary>
        private void StartRecording()
        {
            _status = Status.Recording;
            // Run on the thread pool so the feedback handler returns without waiting on the
            // camera.
            Task.Run(async () =>
            {
                try
                {
                    await _videoRecordingProvider.BeginRecordingVideo().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _resultTcs.SetException(ex);
                }
            });
        }

        private void StopRecording()
        {
            // Setting Finishing first makes the handler ignore any notifications that follow.
            _status = Status.Finishing;
            Task.Run(async () =>
            {
                try
                {
                    // The downloaded video becomes the tcs result that OnExecuteAsync awaits.
                    var video = await _videoRecordingProvider.StopAndDownloadVideo().ConfigureAwait(false);
                    _resultTcs.SetResult(video);
                }
                catch (Exception ex)
                {
                    _resultTcs.SetException(ex);
                }
            });
        }

        /// <summary>
        /// Reverse rotation negates every angle, including the pre-roll and the return. The
        /// rotation component is looked up on each call.
        /// </summary>
        private async Task RotateAsync(double angle)
        {
            if (_shouldInverseRotation)
            {
                angle = -angle;
            }

            await _devicesManagerService
                .TurnTableApi.GetComponent<IRotationProvider>()
                .RotateDegrees(angle).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the downloaded stream to the temporary file, decodes it frame by frame with
        /// OpenCV, and imports the frames in parallel, each with a consecutive ordering id starting
        /// at 0.
        /// </summary>
        private async Task ImportVideoAsync(CameraVideo video)
        {
            using (var fs = _tempVideoFile.Create())
            {
                await video.Stream.CopyToAsync(fs).ConfigureAwait(false);
            }

            var concurrencyLimit = _applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism;

            // The same value is used as initial and maximum count. The SemaphoreSlim constructor
            // throws if it is zero or less.
            using var concurrencyLimitSemaphore = new SemaphoreSlim(concurrencyLimit, concurrencyLimit);
            // The capacity is only an initial size; the list grows to one task per frame.
            var tasks = new List<Task>(concurrencyLimit);
            using var capture = new VideoCapture(_tempVideoFile.FullName);
            var orderingId = 0;
            while (true)
            {
                // A slot is taken before reading, so at most concurrencyLimit decoded frames are
                // held at once.
                await concurrencyLimitSemaphore.WaitAsync().ConfigureAwait(false);
                var frameBuffer = new Mat();

                try
                {
                    capture.Read(frameBuffer);
                    // An empty Mat means the end of the video, which ends the loop.
                    if (frameBuffer.Empty())
                    {
                        frameBuffer.Dispose();
                        break;
                    }
                }
                catch (Exception)
                {
                    frameBuffer.Dispose();
                    throw;
                }

                // Copied so each task captures its own frame's id rather than the counter that
                // keeps increasing.
                var orderingIdCopy = orderingId;
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        // Cancellation is checked before and after each frame import.
                        CancellationToken.ThrowIfCancellationRequested();
                        await _photoSetContentManagerService.ImportImageAsync(
                            frameBuffer,
                            _photoSet,
                            orderingIdCopy,
                            0,
                            video.ImageNameFromCamera,
                            _photoShootingSettings);
                        CancellationToken.ThrowIfCancellationRequested();
                    }
                    finally
                    {
                        // Runs whether the import succeeds, fails or is cancelled, so the Mat is
                        // always freed and the slot always returned.
                        frameBuffer.Dispose();
                        concurrencyLimitSemaphore.Release();
                    }
                }));
                orderingId++;
            }

            // Awaiting WhenAll rethrows the first failed import once every frame task has
            // finished.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        public class Factory
        {
            private readonly ITypeFactory _typeFactory;

            public Factory(ITypeFactory typeFactory)
            {
                _typeFactory = typeFactory;
            }

            /// <summary>
            /// The photo set is passed explicitly and the type factory fills the remaining
            /// constructor parameters from the container. The process is started before it is
            /// returned.
            /// </summary>
            public VideoRecordingBackgroundProcess StartNew(PhotoSet photoSet)
            {
                var videoRecordingProcess = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<VideoRecordingBackgroundProcess>(photoSet);
                videoRecordingProcess.Start();
                return videoRecordingProcess;
            }
        }

        private enum Status
        {
            Starting,
            Recording,
            Finishing
        }
    }
}
