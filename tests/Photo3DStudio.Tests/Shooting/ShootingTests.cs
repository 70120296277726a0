/*
 * Runs photo shooting and device control as the program wires them: processes come from the
 * factories that ProgramHost resolves, commands run through their containers, and the turntable,
 * crane and lights go through their state managers and services. Each test starts a Studio, sets
 * the project's shooting settings with Settings, runs one operation and checks the photo set, the
 * files on disk and the devices' state. Turntable positions are in units where a full turn is
 * 3600, and the table counts as home at any whole number of turns.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using OneOf.Types;
using Stubs.Crane;
using Valmetra.Photo3DStudio.Core.Commands;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.CraneControl.FakeImplementation;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.StandardCrane;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.BackgroundProcesses;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;
using Xunit;

namespace Photo3DStudio.Tests.Shooting
{
    /// <summary>Photo shooting and device control, through the factories, command containers and services as the program creates them.</summary>
    [Collection("Program")]
    public class ShootingTests
    {
        /// <summary>
        /// Callers set further values on the returned group, such as crane angles or the shooting
        /// type, before starting a shoot.
        /// </summary>
        private static PhotoShootingSettingsGroup Settings(Studio studio, int frames, int rows = 1)
        {
            var settings = studio.Project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();
            settings.PhotosCount = frames;
            settings.PhotosCountY = rows;
            settings.RowStartStrategy = PhotoShootingRowStartStrategy.None;
            return settings;
        }

        /// <summary>
        /// The 30-second limit fails the test with a timeout instead of letting a stuck shoot hang
        /// the run.
        /// </summary>
        private static Task ShootAsync(Studio studio) =>
            ProgramHost.Resolve<PhotoShootingBackgroundProcess.Factory>().StartNew(studio.PhotoSet).Task.WaitAsync(TimeSpan.FromSeconds(30));

        /// <summary>The command is created as ApplicationInitializationService.InitializeCommands creates it, then run through its container.</summary>
        private static Task ExecuteAsync<TContainer>(string commandName, object? parameter = null) where TContainer : CommandContainerBase
        {
            // The tests share the "Program" collection, so the command may already exist from an
            // earlier test; the flag lets that pass instead of throwing.
            ProgramHost.Resolve<ICommandManager>().CreateCommand(commandName, throwExceptionWhenCommandIsAlreadyCreated: false);
            // The type factory supplies the container's constructor dependencies from the
            // program's services.
            var container = ProgramHost.Resolve<ITypeFactory>().CreateInstanceWithParametersAndAutoCompletion<TContainer>();
            // The cast throws if the container's command is not a TaskCommand<object>; otherwise
            // the returned task ends when the command's execution does.
            return ((TaskCommand<object>)container.Command).ExecuteAsync(parameter);
        }

        [Fact]
        public async Task StandardShootingOfAFullTurnLeavesOneImagePerFrameOnDiskAndTheTableHome()
        {
            using var studio = await Studio.StartAsync();
            Settings(studio, 4);
            await ShootAsync(studio);

            Assert.Empty(studio.Messages.Shown);
            // Four frames over a full turn are a quarter turn apart: 0, 900, 1800 and 2700.
            Assert.Equal(new[] { 0, 900, 1800, 2700 }, studio.PhotoSet.Rows.Single().Images.Select(i => i.TurntablePositionWhenImageWasTaken));
            var locations = ProgramHost.Resolve<IProjectsLocationProviderService>();
            // Every image's original file must exist under the project's location.
            Assert.All(studio.PhotoSet.Rows[0].Images, i => Assert.True(locations.GetProjectFile(studio.Project.Location, i.OriginalFileName).Exists));
            // The modulo accepts any whole number of turns as home, not only position zero.
            Assert.Equal(0, studio.Table.CurrentSteps % studio.Table.StepsPerRound);
            Assert.Equal(TurntableControlState.Ready, ProgramHost.Resolve<ITurntableControlStateManager>().State);
        }

        [Fact]
        public async Task WithTheCraneEachRowIsShotAtItsCraneAngle()
        {
            using var studio = await Studio.StartAsync(crane: new FakeCraneApi());
            var settings = Settings(studio, 2, rows: 2);
            settings.LowCranePositionDegrees = 10;
            settings.HighCranePositionDegrees = 60;

            await ShootAsync(studio);

            // Two rows of two frames: the first row is shot at the low angle, 10, and the second
            // at the high angle, 60.
            Assert.Equal(new[] { 10, 10, 60, 60 }, studio.PhotoSet.Rows.SelectMany(r => r.Images).Select(i => i.CranePositionWhenImageWasTaken));
            // After shooting, the arm is expected back at the low angle.
            Assert.Equal(10, await studio.Devices.CraneApi!.GetComponent<ICraneMovementProvider>().GetArmPositionDegrees());
            // The test waits for Ready instead of asserting it, since the state may still change
            // after the shooting task completes.
            await Studio.WaitUntilAsync(() => ProgramHost.Resolve<ICraneControlStateManager>().State == CraneControlState.Ready);
        }

        [Fact]
        public async Task CancelStopsTheShootingAndBringsTheTableHome()
        {
            using var studio = await Studio.StartAsync();
            Settings(studio, 36);
            var process = ProgramHost.Resolve<PhotoShootingBackgroundProcess.Factory>().StartNew(studio.PhotoSet);
            // Waiting for the first image puts the cancel in mid-sequence; with 36 frames, a count
            // from 1 to 35 shows the shoot stopped early.
            await Studio.WaitUntilAsync(() => studio.PhotoSet.ImagesCount > 0);

            await process.CancelAsync().WaitAsync(TimeSpan.FromSeconds(10));

            // Canceling must end the process task normally, neither faulted nor canceled.
            Assert.True(process.Task.IsCompletedSuccessfully);
            Assert.InRange(studio.PhotoSet.ImagesCount, 1, 35);
            Assert.Equal(0, studio.Table.CurrentSteps % studio.Table.StepsPerRound);
        }

        [Fact]
        public async Task CancelWhileTheLastFrameDownloadsStillEndsTheShooting()
        {
            using var studio = await Studio.StartAsync();
            Settings(studio, 1);
            var process = ProgramHost.Resolve<PhotoShootingBackgroundProcess.Factory>().StartNew(studio.PhotoSet);
            // Yielding until the process waits for the frame to finish, or its task ends, puts the
            // cancel during the only frame's download.
            while (process.ProcessState != PhotoShootingState.WaitingFinishShootingFrame && !process.Task.IsCompleted)
            {
                await Task.Yield();
            }

            await process.CancelAsync().WaitAsync(TimeSpan.FromSeconds(10));

            Assert.True(process.Task.IsCompletedSuccessfully);
            Assert.Equal(0, studio.Table.CurrentSteps % studio.Table.StepsPerRound);
        }

        [Fact]
        public async Task SingleShootAddsOneImagePerCamera()
        {
            using var studio = await Studio.StartAsync(cameras: 2);

            await ExecuteAsync<PhotoShootingSingleShootCommandContainer>(Commands.PhotoShooting.SingleShoot);

            // Each of the two cameras gets its own row holding a single image.
            Assert.Equal(2, studio.PhotoSet.Rows.Count);
            Assert.All(studio.PhotoSet.Rows, r => Assert.Single(r.Images));
        }

        [Fact]
        public async Task ReshootReplacesOneFrameAtItsPosition()
        {
            using var studio = await Studio.StartAsync();
            Settings(studio, 3);
            await ShootAsync(studio);
            // The middle of three frames, taken at 1200.
            var old = studio.PhotoSet.Rows[0].Images[1];

            await ProgramHost.Resolve<ReshootFrameBackgroundProcess.Factory>().StartNew(old).Task.WaitAsync(TimeSpan.FromSeconds(30));

            var images = studio.PhotoSet.Rows.Single().Images;
            Assert.Equal(3, images.Count);
            Assert.NotEqual(old.OriginalFileName, images[1].OriginalFileName);
            // The new frame gets a new file name but keeps the old frame's turntable position.
            Assert.Equal(old.TurntablePositionWhenImageWasTaken, images[1].TurntablePositionWhenImageWasTaken);
        }

        [Fact]
        public async Task ReshootWithTheCraneReplacesTheFrameInItsRowOnly()
        {
            using var studio = await Studio.StartAsync(crane: new FakeCraneApi());
            var settings = Settings(studio, 2, rows: 2);
            settings.LowCranePositionDegrees = 10;
            settings.HighCranePositionDegrees = 60;
            await ShootAsync(studio);
            // The first row's file names are kept so the test can show the reshoot of row 1 left
            // row 0 alone.
            var untouched = studio.PhotoSet.Rows[0].Images.Select(i => i.OriginalFileName).ToArray();
            var old = studio.PhotoSet.Rows[1].Images[1];

            await ProgramHost.Resolve<ReshootFrameBackgroundProcess.Factory>().StartNew(old).Task.WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(untouched, studio.PhotoSet.Rows[0].Images.Select(i => i.OriginalFileName));
            var image = studio.PhotoSet.Rows[1].Images[1];
            Assert.NotEqual(old.OriginalFileName, image.OriginalFileName);
            // Frame 1 of two in a row is half a turn, 1800, and row 1 is the high crane row at 60
            // degrees.
            Assert.Equal((1800, 60), (image.TurntablePositionWhenImageWasTaken, image.CranePositionWhenImageWasTaken));
        }

        [Fact]
        public async Task DeleteFrameRemovesOneImage()
        {
            using var studio = await Studio.StartAsync();
            Settings(studio, 3);
            await ShootAsync(studio);
            var image = studio.PhotoSet.Rows[0].Images[1];

            // The image is passed as the command's parameter, which names the frame to delete.
            await ExecuteAsync<PhotoSetActionsDeleteFrameCommandContainer>(Commands.PhotoSetActions.DeleteFrame, image);

            Assert.Equal(2, studio.PhotoSet.ImagesCount);
            Assert.DoesNotContain(studio.PhotoSet.Rows[0].Images, i => i.OriginalFileName == image.OriginalFileName);
        }

        [Cameras.CameraFact]
        public async Task VideoShootingOnATurnedTableSplitsTheRecordingOfTheSweepIntoFrames()
        {
            using var rig = await Cameras.CameraRig.Start("canon");
            using var studio = await Studio.StartAsync(cameraManager: rig.Manager);
            var settings = Settings(studio, 8);
            settings.ShootingType = PhotoShootingType.Video;
            settings.LastPhotoPositionDegrees = 180;
            // The table's initial speed, 360 degrees a second, throughout.
            studio.Project.Settings.GetSettingsGroup<TurntableSettingsGroup>().RelativeTargetSpeed = 0;
            // A full revolution before recording leaves the step count a whole turn from zero,
            // which the final modulo check still counts as home.
            await studio.Devices.TurnTableApi!.GetComponent<IRotationProvider>().RotateDegrees(360);

            await ProgramHost.Resolve<VideoRecordingBackgroundProcess.Factory>().StartNew(studio.PhotoSet).Task.WaitAsync(TimeSpan.FromSeconds(60));

            // Every frame of the camera's clip becomes an image, in the clip's order: the camera records
            // from 10 degrees before the first angle to 1 before the last, 189 degrees at 360 a second,
            // about 5 frames at the clip's 10 a second.
            Assert.Empty(studio.Messages.Shown);
            var images = studio.PhotoSet.Rows.Single().Images;
            // The range 3 to 8 leaves room for timing around the estimate of about five frames.
            Assert.InRange(images.Count, 3, 8);
            // OrderingIds run 0, 1, 2 and so on with no gaps, in the order the images sit in the
            // row.
            Assert.Equal(Enumerable.Range(0, images.Count), images.Select(i => i.OrderingId));
            Assert.Equal(0, studio.Table.CurrentSteps % studio.Table.StepsPerRound);
        }

        [Fact]
        public async Task TurntableStateManagerRotatesCancelsAndLocksTheEngine()
        {
            using var studio = await Studio.StartAsync(cameras: 0);
            var manager = ProgramHost.Resolve<ITurntableControlStateManager>();

            manager.ExecuteRotateDegrees(90);
            // 90 degrees is expected to end at 900 steps, the quarter turn also seen in the
            // shooting positions.
            await Studio.WaitUntilAsync(() => manager.State == TurntableControlState.Ready && studio.Table.CurrentSteps == 900);

            manager.ExecuteRotateInfinite(true);
            await Studio.WaitUntilAsync(() => manager.State == TurntableControlState.Rotating);
            manager.ExecuteCancelRotation();
            await Studio.WaitUntilAsync(() => manager.State == TurntableControlState.Ready);
            // Steps read once the state is Ready must not change over the next 100 ms, which shows
            // the infinite rotation really stopped.
            var steps = studio.Table.CurrentSteps;
            await Task.Delay(100);
            Assert.Equal(steps, studio.Table.CurrentSteps);

            await manager.ExecuteSetEngineLockEnabledAsync(true);
            // The lock call is awaited, but the state and the table's engine flag may lag behind
            // it, so the test waits for both.
            await Studio.WaitUntilAsync(() => manager.State == TurntableControlState.Ready && studio.Table.EngineEnabled);
        }

        [Fact]
        public async Task CraneStateManagerMovesAndCancelsAManualMove()
        {
            using var crane = new StandInCrane(0, 9000, unitsPerSecond: 3000);
            // The port is opened here, before the transport gets it, with a 500 ms write timeout
            // and 9600 baud.
            var serialPort = new SerialPort(crane.PortName) { WriteTimeout = 500, BaudRate = 9600 };
            serialPort.Open();
            using var studio = await Studio.StartAsync(cameras: 0, crane: new StandardCraneApi(new StandardCraneCommandRunner(new LegacyLantelinSerialMessagesTransport(serialPort))));
            var manager = ProgramHost.Resolve<ICraneControlStateManager>();
            // The crane must reach Ready before any move is started.
            await Studio.WaitUntilAsync(() => manager.State == CraneControlState.Ready);

            manager.ExecuteMoveToAngle(30);
            // The move counts as finished only when the state is Ready and the reported position
            // is 30.
            await Studio.WaitUntilAsync(() => manager.State == CraneControlState.Ready && manager.PositionDegrees == 30);

            manager.ExecuteManualMove(true);
            await Studio.WaitUntilAsync(() => manager.State == CraneControlState.Moving);
            // While a manual move runs, CanExecuteCancelMove(false) is expected to return false.
            Assert.False(manager.CanExecuteCancelMove(false));
            await Task.Delay(200);
            manager.ExecuteCancelMove();
            await Studio.WaitUntilAsync(() => manager.State == CraneControlState.Ready);
            // After 200 ms of moving from 30, the position must be past 30 and short of 89, so the
            // cancel stopped a move that had begun.
            Assert.InRange(manager.PositionDegrees, 31, 89);
            // The manager's position must match what the crane itself reports, so the two agree
            // after a cancel.
            Assert.Equal(manager.PositionDegrees, await studio.Devices.CraneApi!.GetComponent<ICraneMovementProvider>().GetArmPositionDegrees());
        }

        [Fact]
        public async Task LightsReachTheLampsOfTheSx60Table()
        {
            using var studio = await Studio.StartAsync(cameras: 0);
            var lights = ProgramHost.Resolve<ILightsControlService>();

            // Brightness 0.5 for lamp 1 is expected to reach the table as 128, and 1.0 for all
            // lamps as 255 on every lamp.
            lights.PostBrightnessUpdate(1, 0.5);
            await Studio.WaitUntilAsync(() => studio.Table.Lamps[1] == 128);
            lights.PostBrightnessUpdate(new All(), 1.0);
            await Studio.WaitUntilAsync(() => studio.Table.Lamps.All(l => l == 255));
        }
    }
}
