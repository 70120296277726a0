/*
 * Drives each export profile through the host's RunExport and checks the files written, the paths
 * passed to notifications and any message boxes raised. xUnit builds a new instance per test, so
 * every test gets its own ExportTestHost with project P1 and an empty export folder. Messages and
 * Notifications are static on ExportTestHost, so they are shared. The frame pixels these checks
 * read are (40·i, 100, 200) in OpenCV's BGR order, as the atlas and filter checks show together.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Catel.Services;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Export.Profiles.ViewModels;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Xunit;

namespace Photo3DStudio.Tests.Export
{
    /// <summary>
    /// Each export through RunExport, as the export page, quick export and autosave call it.
    /// </summary>
    [Collection("Program")]
    public sealed class ExportTests : IDisposable
    {
        private readonly ExportTestHost _host = new ExportTestHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Messages are static, so the failure text lists every prompt shown.
        /// </summary>
        private void AssertNoMessages() => Assert.True(ExportTestHost.Messages.Shown.IsEmpty, string.Join("\n", ExportTestHost.Messages.Shown));

        [Fact]
        public async Task OriginalImagesAreCopiedUnderTheTemplatesNames()
        {
            // For frame X=2, Y=0 the template gives "P1_002_0", so the copy is P1_002_0.png.
            await _host.RunExport(new OriginalImagesExportProfile { FrameNameTemplate = "{{ ProductCode }}_{{ FrameNumberX | format: '000' }}_{{ FrameNumberY }}" });

            AssertNoMessages();
            var target = Path.Combine(_host.ExportDirectory, "P1");
            for (var i = 0; i < 4; i++)
            {
                // Byte equality proves the originals are copied unchanged, not re-encoded.
                Assert.Equal(File.ReadAllBytes(Path.Combine(_host.ProjectDirectory, $"{i}.png")), File.ReadAllBytes(Path.Combine(target, $"P1_00{i}_0.png")));
            }

            // Per-frame exports report one path, the product's folder.
            Assert.Equal(new[] { target }, ExportTestHost.Notifications.Paths);
        }

        [Fact]
        public async Task ProcessedImagesHaveTheFiltersAppliedAtTheChosenSizeAndFormat()
        {
            _host.Project.ImageFilters.Add(new BrightnessContrastFilter { BrightnessChange = 10, ContrastChange = 1 });

            // Without a template the frames are named X_Y, as the checks below read them.
            await _host.RunExport(new ProcessedImagesExportProfile { ImageFormat = ImageExportFormat.Png, ResolutionX = 20, ResolutionY = 15 });

            AssertNoMessages();
            for (var i = 0; i < 4; i++)
            {
                using var image = new Mat(Path.Combine(_host.ExportDirectory, "P1", $"{i}_0.png"));
                Assert.Equal(new Size(20, 15), image.Size());
                // Row 7, column 10 is near the centre of the 20x15 frame; the filter adds 10 to
                // each channel, so frame 2 goes from (80, 100, 200) to (90, 110, 210).
                Assert.Equal(new Vec3b((byte)(40 * i + 10), 110, 210), image.At<Vec3b>(7, 10));
            }
        }

        [Fact]
        public async Task SingleFrameNumbersRunOnAcrossRows()
        {
            var photoSet = (PhotoSet)_host.Project.ProjectContent;
            // ToArray takes a snapshot of row 0 before frames are added, giving a 4x2 set whose
            // second row has the same sources.
            foreach (var image in photoSet.Rows[0].Images.ToArray())
            {
                photoSet.AddImage(new PhotoSetImage
                {
                    PhotoSet = photoSet, Id = $"1_{image.Id}", OrderingId = image.OrderingId, SourceName = image.SourceName,
                    OriginalFileName = image.OriginalFileName, ResolutionX = 40, ResolutionY = 30
                }, 1, false);
            }

            // The second argument is a subfolder of ExportDirectory, which keeps the two runs
            // apart. SingleFrameNumber runs 0 to 7 across both rows, so eight files result;
            // numbers restarting each row would overwrite down to four.
            await _host.RunExport(new OriginalImagesExportProfile { FrameNameTemplate = "{{ SingleFrameNumber }}" }, "originals");
            await _host.RunExport(new ProcessedImagesExportProfile { FrameNameTemplate = "{{ SingleFrameNumber }}", ImageFormat = ImageExportFormat.Png, ResolutionX = 20, ResolutionY = 15 }, "processed");

            AssertNoMessages();
            Assert.Equal(8, Directory.GetFiles(Path.Combine(_host.ExportDirectory, "originals", "P1")).Length);
            Assert.Equal(8, Directory.GetFiles(Path.Combine(_host.ExportDirectory, "processed", "P1")).Length);
        }

        [Fact]
        public async Task ImageAtlasHasTheLayoutsGridOfFramesInAFolderThatDidNotExist()
        {
            // "new folder" does not exist yet, so the export must create it.
            await _host.RunExport(new ImageAtlasExportProfile { Layout = AtlasLayout.Multirow, ImageFormat = ImageExportFormat.Png, ResolutionX = 20, ResolutionY = 15 }, "new folder");

            AssertNoMessages();
            var path = Path.Combine(_host.ExportDirectory, "new folder", "P1.png");
            // An atlas reports the image file itself, not a folder.
            Assert.Equal(new[] { path }, ExportTestHost.Notifications.Paths);
            using var atlas = new Mat(path);
            // Four 20x15 frames in the multirow layout form a 2x2 grid of 40x30.
            Assert.Equal(new Size(40, 30), atlas.Size());
            // Frame 3 (blue 120) is the lower right cell.
            Assert.Equal(new Vec3b(120, 100, 200), atlas.At<Vec3b>(22, 30));
        }

        [Fact]
        public async Task VideoIsMadeByFfmpeg()
        {
            // The program runs Resources/ffmpeg.exe of its folder; here that is Debian's ffmpeg.
            var ffmpeg = Path.Combine(AppContext.BaseDirectory, "Resources", "ffmpeg.exe");
            // The folder must exist before the link can be made in it.
            Directory.CreateDirectory(Path.GetDirectoryName(ffmpeg));
            // File.CreateSymbolicLink fails on an existing path, so a repeated run reuses the
            // link.
            if (!File.Exists(ffmpeg))
            {
                File.CreateSymbolicLink(ffmpeg, "/usr/bin/ffmpeg");
            }

            await _host.RunExport(new PhotoSetToVideoExportProfile { Format = ExportVideoFormat.MP4_H264, ResolutionX = 40, ResolutionY = 30 });

            AssertNoMessages();
            var video = File.ReadAllBytes(Path.Combine(_host.ExportDirectory, "P1.mp4"));
            // Bytes 4 to 7 of an MP4 file are the type of its leading ftyp box.
            Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(video, 4, 4));
            // The export's scratch folder must be gone once the video is done.
            Assert.False(Directory.Exists(Path.Combine(_host.ProjectDirectory, "export_temp")));
        }

        [Fact]
        public async Task HtmlPlayerWritesPageScriptAndFramesOfEachZoomLevel()
        {
            await _host.RunExport(new HtmlPlayerExportProfile { ResolutionX = 20, ResolutionY = 16, ZoomLevels = new[] { 50, 100 } });

            AssertNoMessages();
            var page = File.ReadAllText(Path.Combine(_host.ExportDirectory, "P1.html"));
            // Four frames in one row give 4 horizontal and 1 vertical frame.
            Assert.Contains("\"horizontalFramesCount\":4,\"verticalFramesCount\":1,\"zoomLevels\":[50,100]", page);
            Assert.Contains("data-frames=\"P1\"", page);
            Assert.Contains("playerSettings", File.ReadAllText(Path.Combine(_host.ExportDirectory, "player.js")));
            // Each zoom level has its own folder; at 50 the 20x16 frame becomes 10x8.
            using var frame = new Mat(Path.Combine(_host.ExportDirectory, "P1", "50", "0_3.jpg"));
            Assert.Equal(new Size(10, 8), frame.Size());
        }

        [Fact]
        public async Task ExistingTargetIsHandledByTheConflictStrategy()
        {
            var atlas = Path.Combine(_host.ExportDirectory, "P1.png");
            File.WriteAllText(atlas, "old");
            // Without a set strategy the export asks; answering No must leave the file alone.
            ExportTestHost.Messages.Answer = MessageResult.No;

            await _host.RunExport(new ImageAtlasExportProfile { ImageFormat = ImageExportFormat.Png, ResolutionX = 20, ResolutionY = 15 });

            Assert.Single(ExportTestHost.Messages.Shown);
            Assert.Equal("old", File.ReadAllText(atlas));

            // Clearing the static record lets the second run prove it raised no prompt.
            ExportTestHost.Messages.Clear();
            ExportTestHost.Messages.Answer = MessageResult.Yes;
            // Overwrite replaces the file without asking, whatever the answer would be.
            await _host.RunExport(new ImageAtlasExportProfile { ImageFormat = ImageExportFormat.Png, ResolutionX = 20, ResolutionY = 15, NameConflictHandlingStrategy = ExportNameConflictHandlingStrategy.Overwrite });

            AssertNoMessages();
            Assert.NotEqual("old", File.ReadAllText(atlas));
        }

        [Fact]
        public void ResolutionPickerKeepsTheFramesAspectRatio()
        {
            // The frames are 1200x800, so the first choice is that size.
            var picker = new ExportResolutionPickerViewModel(new ExportResolutionPicker(1200, 800, 1200, 800, false), ProgramHost.Resolve<ILanguageService>());
            var entry = picker.SelectedResolution;
            Assert.Equal((1200, 800), (entry.ResolutionX, entry.ResolutionY));

            entry.ResolutionX = 600;

            // Keeping 3:2, a width of 600 gives 600 · 800 / 1200 = 400.
            Assert.Equal(400, entry.ResolutionY);
        }
    }
}
