/*
 * Starts CameraManagerService as the program does and waits until a camera of the chosen kind
 * appears in Manager.Cameras. Start creates the SDK folders, writes an empty module file for the
 * "nikon" kind, and calls ReloadEdsdk then ReloadNikon. It then polls with Until for a controller
 * whose CameraApi has the kind's type, and Disconnect cuts off the camera of that same kind. The
 * static helpers hold the checks that the fake and SDK-backed camera tests share.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Catel.MVVM;
using OpenCvSharp;
using Valmetra.Photo3DStudio.CameraControl.Canon;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.LegacyCanon;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Nikon;
using Valmetra.Photo3DStudio.CameraControl.Services;
using Xunit;

namespace Photo3DStudio.Tests.Cameras
{
    /// <summary>
    /// A CameraManagerService started as the program starts it (SDK folders under the working
    /// directory, ReloadEdsdk then ReloadNikon), with the camera of one SDK stand-in found.
    /// The stand-ins are process-wide, so the tests that use them share one collection.
    /// </summary>
    [CollectionDefinition(nameof(CameraRig), DisableParallelization = true)]
    public sealed class CameraRig : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
        private const string EdsdkVersion = "13.13.41";
        private static readonly string NikonModule = Path.Combine(@"Resources\NikonLibs", "StandIn.md3");
        private readonly string _kind;

        private CameraRig(string kind, CameraManagerService manager)
        {
            _kind = kind;
            Manager = manager;
        }

        public CameraManagerService Manager { get; }
        public CameraController Camera { get; private set; }

        public static async Task<CameraRig> Start(string kind)
        {
            // The folders that the providers look in, as the program ships them (backslashes: one folder name here).
            Directory.CreateDirectory($@"Resources\EDSDK\{EdsdkVersion}\Win64");
            Directory.CreateDirectory(@"Resources\NikonLibs");
            // Only the "nikon" kind gets the empty module file; Dispose deletes it for every kind,
            // which does nothing when it was never written.
            if (kind == "nikon")
            {
                File.WriteAllBytes(NikonModule, Array.Empty<byte>());
            }

            var rig = new CameraRig(kind, new CameraManagerService(new CommandManager())
            {
                SaveMedia = CameraSaveMedia.Host,
                IsUsingLegacyCanonWrapper = kind == "legacy",
            });
            rig.Manager.ReloadEdsdk(EdsdkVersion);
            rig.Manager.ReloadNikon();
            // The assignment inside the condition stores each probe's result in Camera, so when
            // the loop ends Camera already holds the found controller; cameras of another API type
            // in the list are passed over.
            await Until(() => (rig.Camera = rig.Manager.Cameras.Items.FirstOrDefault(c => c.CameraApi.GetType() == rig.ApiType)) != null);
            return rig;
        }

        /// <summary>
        /// Any kind string other than "canon" and "legacy" selects NikonCameraApi, matching the
        /// default branch of Disconnect.
        /// </summary>
        private Type ApiType => _kind switch
        {
            "canon" => typeof(CanonCameraApi),
            "legacy" => typeof(CanonLegacyCameraApi),
            _ => typeof(NikonCameraApi),
        };

        public void Disconnect()
        {
            switch (_kind)
            {
                case "canon": Stubs.CanonEdsdkCamera.Disconnect(); break;
                case "legacy": Stubs.CanonLegacyCamera.Disconnect(); break;
                default: Stubs.NikonCamera.Disconnect(); break;
            }
        }

        public void Dispose()
        {
            Manager.Dispose();
            File.Delete(NikonModule);
        }

        public static async Task Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            // The condition is checked before the first delay, so one that is already true returns
            // at once. Otherwise it is re-checked every 20 ms, and the assertion fails once
            // Timeout has elapsed, after at most about 750 checks.
            while (!condition())
            {
                Assert.True(clock.Elapsed < Timeout, "Timed out");
                await Task.Delay(20);
            }
        }

        public static void AssertDecodes(CameraImage image)
        {
            // Reads Length bytes from the stream's current position, so the stream is expected to
            // be at its start.
            var bytes = new BinaryReader(image.Stream).ReadBytes((int)image.Stream.Length);
            // Only images with the "jpg" extension must begin with the JPEG start-of-image marker
            // 0xFF 0xD8; raw formats face only the decode below.
            Assert.True(image.Format.Extension != "jpg" || (bytes[0] == 0xFF && bytes[1] == 0xD8), "not JPEG data");
            using var mat = Cv2.ImDecode(bytes, ImreadModes.Unchanged);
            // ImDecode returns an empty Mat rather than throwing when it cannot read the bytes as
            // an image.
            Assert.False(mat.Empty());
        }

        public static async Task AssertLiveViewStartsAndStops(CameraController camera)
        {
            var liveView = camera.CameraApi.GetComponent<ILiveViewProvider>();
            // Asynchronous continuations: the test goes on off the camera's live-view thread.
            var frame = new TaskCompletionSource<CameraImage>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Subscribing before live view starts keeps the first frame from being missed. Only
            // items of the first case are frames, and TrySetResult ignores every frame after the
            // first.
            using var frames = camera.LiveView.Where(f => f.IsT0).Subscribe(f => frame.TrySetResult(f.AsT0));

            await camera.ExecuteStartLiveView();
            AssertDecodes(await frame.Task.WaitAsync(Timeout));
            Assert.True(liveView.IsLiveViewEnabled);

            await camera.ExecuteStopLiveView();
            Assert.False(liveView.IsLiveViewEnabled);
            Assert.Equal(CameraControlState.Ready, camera.State);
        }

        public static async Task AssertSettingsReachTheCamera(CameraController camera)
        {
            var settings = camera.CameraApi.GetComponent<IBasicPhotoShootingSettingsProvider>();
            // The last value of each list is set, and each read-back is compared by ValueName, so
            // a getter that returns a new value object still matches.
            var iso = settings.AvailableIsoValues.Last();
            var shutterSpeed = settings.AvailableShutterSpeedValues.Last();
            var aperture = settings.AvailableApertureValues.Last();

            await settings.SetIso(iso);
            await settings.SetShutterSpeed(shutterSpeed);
            await settings.SetAperture(aperture);

            Assert.Equal(iso.ValueName, (await settings.GetIso()).ValueName);
            Assert.Equal(shutterSpeed.ValueName, (await settings.GetShutterSpeed()).ValueName);
            Assert.Equal(aperture.ValueName, (await settings.GetAperture()).ValueName);
        }
    }

    /// <summary>The cameras draw and the tests decode pictures with OpenCvSharp, whose served native runtime is for linux-x64 only.</summary>
    public sealed class CameraFactAttribute : FactAttribute
    {
        public CameraFactAttribute()
        {
            if (!OperatingSystem.IsLinux() || RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "OpenCvSharp's served native runtime is for linux-x64 only";
            }
        }
    }

    public sealed class CameraTheoryAttribute : TheoryAttribute
    {
        public CameraTheoryAttribute()
        {
            // Reuses CameraFactAttribute's check, so theories and facts skip under the same
            // condition.
            Skip = new CameraFactAttribute().Skip;
        }
    }
}
