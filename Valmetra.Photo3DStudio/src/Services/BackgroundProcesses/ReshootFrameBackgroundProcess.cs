/*
 * Re-shoots a single frame of a photo set. OnExecuteAsync checks the turntable, the cameras and,
 * for multi-row sets with at most one camera, the crane. It then puts the devices into
 * photo-shooting state and moves crane and turntable to where the original image was captured.
 * Every camera shoots at once, and the new frame replaces the old one in each affected row under
 * the same OrderingId before all projects are saved. The finally block tries to return the
 * turntable to step 0, optionally disable the engine, lower the crane and leave photo-shooting
 * state, logging any cleanup errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Catel.Services;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.CraneControl.Extensions;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.Services.BackgroundProcesses
{
    public class ReshootFrameBackgroundProcess : BackgroundProcessBase
    {

        /// <summary>
        /// Builds the process through Catel's type factory, passing the image explicitly and
        /// letting the container supply the other constructor arguments, then calls Start before
        /// handing it back.
        /// </summary>
        public class Factory
        {
            private readonly Catel.IoC.ITypeFactory _typeFactory;

            public Factory(Catel.IoC.ITypeFactory typeFactory)
            {
                _typeFactory = typeFactory;
            }

            public ReshootFrameBackgroundProcess StartNew(PhotoSetImage image)
            {
                ReshootFrameBackgroundProcess backgroundProcess = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<ReshootFrameBackgroundProcess>(image);
                backgroundProcess.Start();
                return backgroundProcess;
            }
        }

        private readonly PhotoSetImage _imageToReshoot;
        private readonly ICameraManagerService _cameraManagerService;
        private readonly ITurntableControlStateManager _turntableControlStateManager;
        private readonly ICraneControlStateManager _craneControlStateManager;
        private readonly IValmetraDevicesManagerService _deviceManagerService;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
        private readonly ILanguageService _languageService;
        /// <summary>
        /// Read once from the image's project in the constructor; it supplies the rotation
        /// direction, the unlock flag, the low crane angle and the import settings.
        /// </summary>
        private readonly Core.ProjectManagement.ProjectSettings.Models.PhotoShootingSettingsGroup _photoShootingSettings;
        private readonly IProjectsSavePointService _projectsSavePointService;
        /// <summary>
        /// Assigned at the start of OnExecuteAsync and checked for null there, so later uses in the
        /// same run, the finally block included, can rely on it.
        /// </summary>
        private ITurntableApi _turntableApi;
        /// <summary>
        /// Turntable position in steps as tracked by this class alone. It starts at 0, so the
        /// turntable is treated as sitting at step 0 when the run begins, and it changes only after
        /// a rotation succeeds.
        /// </summary>
        private int _turntablePosition;

        public ReshootFrameBackgroundProcess(PhotoSetImage imageToReshoot, ICameraManagerService cameraManagerService, ITurntableControlStateManager turntableControlStateManager, 
            ICraneControlStateManager craneControlStateManager, IValmetraDevicesManagerService deviceManagerService, IPhotoSetContentManagerService photoSetContentManagerService, 
            ILanguageService languageService, IProjectsSavePointService projectsSavePointService)
        {
            _imageToReshoot = imageToReshoot;
            _cameraManagerService = cameraManagerService;
            _turntableControlStateManager = turntableControlStateManager;
            _craneControlStateManager = craneControlStateManager;
            _deviceManagerService = deviceManagerService;
            _photoSetContentManagerService = photoSetContentManagerService;
            _languageService = languageService;
            _projectsSavePointService = projectsSavePointService;
            _photoShootingSettings = imageToReshoot.PhotoSet.Project.Settings.GetSettingsGroup<Core.ProjectManagement.ProjectSettings.Models.PhotoShootingSettingsGroup>();
        }

        protected override async Task OnExecuteAsync()
        {
            _turntableApi = _deviceManagerService.TurnTableApi;
            if (_turntableApi == null)
            {
                throw new InvalidOperationException("Turntable not connected");
            }
            // Snapshot of the connected cameras; this same array is used to enter state, to shoot
            // and to exit state.
            CameraController[] cameras = _cameraManagerService.Cameras.Items.ToArray();
            ICraneApi craneApi = _deviceManagerService.CraneApi;
            bool useCrane = false;
            // Example: 3 rows with 1 camera uses the crane and requires it to be connected; 3 rows
            // with 3 cameras skips the crane and goes on to the count check below.
            if (_imageToReshoot.PhotoSet.Rows.Count > 1 && cameras.Length <= 1)
            {
                useCrane = true;
                if (craneApi == null)
                {
                    throw new InvalidOperationException("Crane not connected");
                }
            }
            // Without the crane each row maps to one camera by index, so counts must match.
            if (!useCrane && cameras.Length != _imageToReshoot.PhotoSet.Rows.Count)
            {
                throw new InvalidOperationException("Connected cameras count does not correspond with vertical images count for multicam reshoot");
            }
            // All validation sits outside this try, so a failed check throws before any device
            // changes state and the cleanup in finally does not run.
            try
            {
                Progress = 0;

                CurrentStatus = _languageService.GetString("Rotating");
                // Cameras enter photo-shooting state one after another, each awaited before the
                // next.
                foreach (CameraController cameraController in cameras)
                {
                    await cameraController.EnterPhotoShootingStateAsync().ConfigureAwait(false);
                }
                await _turntableControlStateManager.EnterPhotoShootingStateAsync().ConfigureAwait(false);
                if (useCrane)
                {
                    _craneControlStateManager.EnterPhotoShootingStateAsync();
                }

                if (useCrane)
                {
                    CurrentStatus = _languageService.GetString("Moving arm");
                    // The crane is moved to the angle recorded with the original image before the
                    // turntable turns.
                    await craneApi.GetComponent<ICraneMovementProvider>().MoveToAngle(_imageToReshoot.CranePositionWhenImageWasTaken).ConfigureAwait(false);
                }

                Progress = 0.25;
                // Turns by the shorter way from the tracked position to the step position recorded
                // with the original image.
                await MoveTurntableToPositionAsync(_imageToReshoot.TurntablePositionWhenImageWasTaken).ConfigureAwait(false);

                Progress = 0.5;
                CurrentStatus = _languageService.GetString("Taking frame");

                // Old images are looked up in every row before shooting (with the crane, in the
                // image's own row only), keyed by OrderingId; First throws if any row lacks that
                // frame. They are removed only once the new frames are shot.
                List<int> rowIndexes = Enumerable.Range(0, _imageToReshoot.PhotoSet.Rows.Count).Where(r => !useCrane || _imageToReshoot.PhotoSet.Rows[r].Images.Contains(_imageToReshoot)).ToList();
                List<PhotoSetImage> imagesToRemove = new List<PhotoSetImage>();
                foreach (PhotoSetRow setRow in rowIndexes.Select(r => _imageToReshoot.PhotoSet.Rows[r]))
                {
                    imagesToRemove.Add(setRow.Images.First(i => i.OrderingId == _imageToReshoot.OrderingId));
                }

                // All cameras shoot concurrently; results keep camera order, so frames[i] goes to
                // row rowIndexes[i].
                CameraImageSet[] frames = await Task.WhenAll(cameras.Select(c => c.CameraApi.GetComponent<IPhotoShootingProvider>().ShootPhotos())).ConfigureAwait(false);

                // Old images are removed only after every camera has returned its frame, so a
                // failed shot leaves them in place.
                foreach (PhotoSetImage imageToRemove in imagesToRemove)
                {
                    await _photoSetContentManagerService.RemoveSingleImageAsync(imageToRemove, false).ConfigureAwait(false);
                }

                // Without the crane, frames and rowIndexes both have the row count as their
                // length, because of the camera count check above.
                for (int i = 0; i < frames.Length; i++)
                {
                    // The new image keeps the old image's OrderingId, row, turntable position and
                    // crane angle.
                    await _photoSetContentManagerService.ImportCameraImageSetAsync(frames[i], _imageToReshoot.PhotoSet, _imageToReshoot.OrderingId, rowIndexes[i], _imageToReshoot.TurntablePositionWhenImageWasTaken, _imageToReshoot.CranePositionWhenImageWasTaken, true, _photoShootingSettings).ConfigureAwait(false);
                }
                // Reached only if every removal and import succeeded; any exception before this
                // point skips the save.
                await _projectsSavePointService.SaveAllProjects().ConfigureAwait(false);
            }
            finally
            {
                // Returning, unlocking and lowering the crane share one try, so if the return
                // fails, the engine is not disabled and the crane stays where it is. The error is
                // only logged.
                try
                {
                    Progress = 0.75;
                    CurrentStatus = _languageService.GetString("Rotating");
                    await ReturnTurntableToInitialPositionAsync().ConfigureAwait(false);
                    if (_photoShootingSettings.UnlockAfterPhotoShooting)
                    {
                        await _turntableApi.GetComponent<IEngineLockControlProvider>().SetEngineEnabled(false).ConfigureAwait(false);
                    }
                    if (useCrane)
                    {
                        // The crane goes to the configured low angle, not to the angle it held
                        // before the reshoot.
                        await craneApi.GetComponent<ICraneMovementProvider>().MoveToAngle(_photoShootingSettings.LowCranePositionDegrees).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unable to return turntable to initial position.");
                }

                // Each camera has its own try, so one failure does not stop the others from
                // leaving state; disposed cameras are skipped.
                foreach (CameraController cameraController in cameras)
                {
                    try
                    {
                        if (!cameraController.IsDisposed && cameraController.CanExitPhotoShootingState())
                        {
                            await cameraController.ExitPhotoShootingStateAsync().ConfigureAwait(false);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Unable to exit camera PhotoShootingState.");
                    }
                }
                // Turntable and crane exits are guarded separately as well. Since every cleanup
                // error is caught and logged, an exception from the main body still propagates
                // unchanged.
                try
                {
                    if (_turntableControlStateManager.CanExitPhotoShootingState())
                    {
                        _turntableControlStateManager.ExitPhotoShootingState();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unable to exit turntable PhotoShootingState");
                }
                try
                {
                    if (useCrane && _craneControlStateManager.CanExitPhotoShootingState())
                    {
                        _craneControlStateManager.ExitPhotoShootingState();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unable to exit crane PhotoShootingState");
                }
            }
        }


        /// <summary>
        /// Picks the shorter signed step count from the tracked position to targetPosition, rotates
        /// by it, then records the new position.
        /// </summary>
        private async Task MoveTurntableToPositionAsync(int targetPosition)
        {
            SerilogTimings.Operation op = SerilogTimings.Operation.Begin("Rotating turntable from position {CurrentPosition} to {TargetPosition}", _turntablePosition, targetPosition);
            try
            {
                // If the turntable is already there, nothing is rotated and steps per round are
                // not queried.
                if (targetPosition == _turntablePosition)
                {
                    op.Complete();
                    return;
                }

                int stepsPerRound = await _turntableApi.GetComponent<IRotationProvider>().GetStepsPerRound().ConfigureAwait(false);

                int stepsToRotate;
                // Example with 3200 steps per round: from 0 to 3000, clockwise is 3000 and
                // counter-clockwise is -200, so -200 is used.
                if (targetPosition > _turntablePosition)
                {
                    int clockwiseRotation = targetPosition - _turntablePosition;
                    int counterClockwiseRotation = targetPosition - _turntablePosition - stepsPerRound;

                    // On a tie the strict comparison keeps the positive value: from 0 to 1600 with
                    // 3200 steps, it rotates +1600.
                    stepsToRotate = Math.Abs(clockwiseRotation) > Math.Abs(counterClockwiseRotation) ? counterClockwiseRotation : clockwiseRotation;
                }
                else
                {
                    // Example with 3200 steps: from 3000 to 0, clockwise is 200 and
                    // counter-clockwise is -3000, so 200 is used.
                    int clockwiseRotation = stepsPerRound - _turntablePosition + targetPosition;
                    int counterClockwiseRotation = targetPosition - _turntablePosition;

                    stepsToRotate = Math.Abs(clockwiseRotation) > Math.Abs(counterClockwiseRotation) ? counterClockwiseRotation : clockwiseRotation;
                }

                await RotateTurntableAsync(stepsToRotate).ConfigureAwait(false);
                // The modulo keeps the stored position below stepsPerRound. If
                // RotateTurntableAsync throws, this line is not reached and the old position
                // remains.
                _turntablePosition = targetPosition % stepsPerRound;
                op.Complete();
            }
            finally
            {
                // Dispose runs in every case, but Complete is reached only when the method
                // succeeds.
                op?.Dispose();
            }
        }

        private Task ReturnTurntableToInitialPositionAsync()
        {
            return MoveTurntableToPositionAsync(0);
        }

        private async Task RotateTurntableAsync(int steps)
        {
            // The sign chosen by MoveTurntableToPositionAsync is inverted here, so the stored
            // position logic stays the same either way.
            if (_photoShootingSettings.ReverseRotation)
            {
                steps = -steps;
            }
            await _turntableApi.GetComponent<IRotationProvider>().RotateSteps(steps).ConfigureAwait(false);
        }
    }
}
