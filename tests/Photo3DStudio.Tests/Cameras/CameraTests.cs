/*
 * Checks camera controllers through the program's fake manager and through CameraManagerService
 * with each kind CameraRig supports, on linux-x64 only. FakeCameraTests build a fresh manager per
 * test. CameraManagerServiceTests start a CameraRig per case inside the CameraRig collection, so
 * no two cases touch the process-wide cameras at once. The shared checks live in CameraRig, and
 * the tests here add format choice, disconnection, video and two failure paths.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Catel.MVVM;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Fake;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Xunit;

namespace Photo3DStudio.Tests.Cameras
{
    /// <summary>The program's fake cameras, as FakeCameraManagerService hands them out.</summary>
    public class FakeCameraTests
    {
        private static CameraController FirstFakeCamera()
        {
            var manager = new FakeCameraManagerService(new CommandManager());
            manager.ReloadEdsdk("13.13.41");
            // The fake manager lists four cameras after ReloadEdsdk; the tests use the first.
            Assert.Equal(4, manager.Cameras.Count);
            return manager.Cameras.Items.First();
        }

        [CameraFact]
        public async Task ASingleShotReturnsAJpegImage()
        {
            var camera = FirstFakeCamera();

            var set = await camera.ExecuteShootSinglePhoto();

            Assert.Equal(CameraControlState.Ready, camera.State);
            // A single shot must return exactly one image, and the camera must be back in Ready
            // once the command ends.
            CameraRig.AssertDecodes(Assert.Single(set.Images));
        }

        [CameraFact]
        public async Task LiveViewYieldsFramesAndStops()
        {
            var camera = FirstFakeCamera();
            await CameraRig.AssertLiveViewStartsAndStops(camera);
        }

        [CameraFact]
        public async Task SettingsAreKept()
        {
            var camera = FirstFakeCamera();
            await CameraRig.AssertSettingsReachTheCamera(camera);
        }
    }

    /// <summary>Cameras of the SDK stand-ins, through CameraManagerService as the program starts it.</summary>
    [Collection(nameof(CameraRig))]
    public class CameraManagerServiceTests
    {
        [CameraTheory]
        [InlineData("canon", "RAW + Jpeg Large Fine", "cr2 jpg")]
        [InlineData("legacy", "RAW + LargeJpegFine", "cr2 jpg")]
        [InlineData("nikon", "RAW + JPEG Fine", "nef jpg")]
        public async Task TheCameraIsListedAndAShotSavesTheChosenFormat(string kind, string formatName, string extensions)
        {
            using var rig = await CameraRig.Start(kind);
            var shooting = rig.Camera.CameraApi.GetComponent<IPhotoShootingProvider>();
            // Single throws unless exactly one format carries this name, so each InlineData name
            // has to match exactly one listed format.
            var format = shooting.AvailableImageSetFormats.Single(f => f.ValueName == formatName);
            await shooting.SetImageSetFormat(format);

            var set = await shooting.ShootPhotos().WaitAsync(CameraRig.Timeout);

            // Same checks that the set reports the very format object just chosen, not merely an
            // equal one.
            Assert.Same(format, set.Format);
            // The joined extensions fix both content and order; for example "cr2 jpg" means the
            // raw image comes before the JPEG.
            Assert.Equal(extensions, string.Join(" ", set.Images.Select(i => i.Format.Extension)));
            Assert.All(set.Images, CameraRig.AssertDecodes);
        }

        [CameraTheory]
        [InlineData("canon")]
        [InlineData("legacy")]
        [InlineData("nikon")]
        public async Task ASettingChangeReachesTheCamera(string kind)
        {
            using var rig = await CameraRig.Start(kind);
            await CameraRig.AssertSettingsReachTheCamera(rig.Camera);
        }

        [CameraTheory]
        [InlineData("canon")]
        [InlineData("legacy")]
        [InlineData("nikon")]
        public async Task LiveViewStartsAndStops(string kind)
        {
            using var rig = await CameraRig.Start(kind);
            await CameraRig.AssertLiveViewStartsAndStops(rig.Camera);
        }

        [CameraTheory]
        [InlineData("canon")]
        [InlineData("legacy")]
        [InlineData("nikon")]
        public async Task ADisconnectedCameraLeavesCameras(string kind)
        {
            using var rig = await CameraRig.Start(kind);

            rig.Disconnect();

            // Removal from Cameras is not immediate after the disconnect, so the test polls, then
            // checks that the removed controller was disposed.
            await CameraRig.Until(() => !rig.Manager.Cameras.Items.Contains(rig.Camera));
            Assert.True(rig.Camera.IsDisposed);
        }

        [CameraFact]
        public async Task CanonVideoRecordingStartsAndStops()
        {
            using var rig = await CameraRig.Start("canon");
            var video = rig.Camera.CameraApi.GetComponent<IVideoRecordingProvider>();
            Assert.Equal(VideoRecordingStatus.Ready, await video.GetStatus());

            await video.BeginRecordingVideo();
            Assert.Equal(VideoRecordingStatus.Recording, await video.GetStatus());
            // StopAndDownloadVideo ends the recording and hands back the clip, which the using
            // disposes once its stream has been read.
            using var clip = await video.StopAndDownloadVideo().WaitAsync(CameraRig.Timeout);

            Assert.Equal(VideoRecordingStatus.Ready, await video.GetStatus());
            Assert.EndsWith(".AVI", clip.ImageNameFromCamera);
            // AVI files are RIFF containers, so the first four bytes must read "RIFF" in ASCII.
            Assert.Equal("RIFF", Encoding.ASCII.GetString(new BinaryReader(clip.Stream).ReadBytes(4)));
        }

        [CameraFact]
        public async Task AShotTheCameraRefusesFailsTheCommand()
        {
            using var rig = await CameraRig.Start("legacy");
            var settings = rig.Camera.CameraApi.GetComponent<IBasicPhotoShootingSettingsProvider>();
            var shooting = rig.Camera.CameraApi.GetComponent<IPhotoShootingProvider>();
            // A one-second exposure: a second press comes while the camera is still busy.
            await settings.SetShutterSpeed(settings.AvailableShutterSpeedValues.Single(v => v.ValueName == "1\""));

            // The first shot is started but not awaited to its end, so the second press arrives
            // while the exposure is still running.
            await shooting.BeginShootPhotos();
            var refused = await shooting.BeginShootPhotos();

            // Starting the refused shot does not throw; the failure surfaces as
            // CameraCommandFailedException when its command is awaited.
            await Assert.ThrowsAsync<CameraCommandFailedException>(() => refused.WaitFinishAsync().WaitAsync(CameraRig.Timeout));
        }

        [CameraFact]
        public async Task AFailedSingleShotLeavesTheCameraReady()
        {
            using var rig = await CameraRig.Start("canon");
            // Canon cannot hand over photos kept on the card only, so the shot throws.
            rig.Camera.CameraApi.GetComponent<IPhotoShootingProvider>().SaveMedia = CameraSaveMedia.Camera;

            // The shot throws inside ExecuteShootSinglePhoto, and the check below shows the
            // controller's state is back at Ready afterwards.
            await Assert.ThrowsAsync<System.ArgumentException>(() => rig.Camera.ExecuteShootSinglePhoto());

            Assert.Equal(CameraControlState.Ready, rig.Camera.State);
        }
    }
}
