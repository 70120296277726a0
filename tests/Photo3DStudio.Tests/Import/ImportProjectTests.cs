using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OpenCvSharp;
using Xunit;

namespace Photo3DStudio.Tests.Import
{
    /// <summary>
    /// The program's import (Ctrl+O) of files that the tests write.
    /// </summary>
    [Collection(nameof(ImportRig))]
    public sealed class ImportProjectTests : IDisposable
    {
        private readonly ImportRig _rig;
        private readonly string _folder = Directory.CreateTempSubdirectory("import").FullName;

        public ImportProjectTests(ImportRig rig) => _rig = rig;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public async Task PickingOneImageImportsItsWholeNumberedSeries()
        {
            foreach (var name in new[] { "shoe_01_1", "shoe_01_2", "shoe_01_3", "shoe_02_1", "shoe_02_2", "shoe_02_3", "shoe_01_1 (copy)", "other_1" })
            {
                WriteImage(name);
            }

            var photoSet = Assert.Single(await _rig.ImportAsync(Path.Combine(_folder, "shoe_02_2.png")));

            Assert.Equal(new[] { "shoe_01_1 shoe_01_2 shoe_01_3", "shoe_02_1 shoe_02_2 shoe_02_3" },
                photoSet.Rows.Select(r => string.Join(" ", r.Images.Select(i => i.SourceName))));
            Assert.Equal(Path.GetFileName(_folder), photoSet.Project.ProductCode);
        }

        [Fact]
        public async Task ASeriesWithAGapReportsTheParserStatus()
        {
            foreach (var name in new[] { "a_1_1", "a_1_2", "a_1_3", "a_2_1", "a_2_3" })
            {
                WriteImage(name);
            }

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => _rig.ImportAsync(Path.Combine(_folder, "a_1_1.png")));
            Assert.Contains("RowsLengthDiffers", error.Message);
        }

        [Fact]
        public async Task AVideoImportsAsItsFrames()
        {
            var file = Path.Combine(_folder, "turn.avi");
            using (var writer = new VideoWriter(file, FourCC.MJPG, 10, new Size(32, 24)))
            {
                for (var frame = 0; frame < 4; frame++)
                {
                    using var image = new Mat(24, 32, MatType.CV_8UC3, Scalar.All(frame * 60));
                    writer.Write(image);
                }
            }

            var photoSet = Assert.Single(await _rig.ImportAsync(file));

            Assert.Equal(new[] { 0, 1, 2, 3 }, photoSet.Rows.Single().Images.Select(i => i.OrderingId));
            Assert.Equal("turn", photoSet.Project.ProductCode);
        }

        private void WriteImage(string name)
        {
            using var image = new Mat(8, 8, MatType.CV_8UC3, Scalar.All(name.Length * 10));
            Cv2.ImWrite(Path.Combine(_folder, name + ".png"), image);
        }
    }
}
