/*
 * Tests the program's import of images and videos that the tests write with OpenCV into the host's
 * folder. Each test creates its files, imports one of them through ImportHost and checks the photo
 * set that comes back: a whole series found from one picked name, numeric ordering, a failed grid
 * reported in the exception message, and a video split into frames. xUnit builds a new instance
 * for each test, so every test gets its own host, which Dispose releases.
 */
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
    [Collection("Program")]
    public sealed class ImportProjectTests : IDisposable
    {
        private readonly ImportHost _host = new ImportHost();

        public void Dispose() => _host.Dispose();

        [Fact]
        public async Task PickingOneImageImportsItsWholeNumberedSeries()
        {
            // The "(copy)" name and "other_1" sit beside the series, and the expected rows hold
            // neither; the two numbers in each shoe name give two rows of three columns.
            foreach (var name in new[] { "shoe_01_1", "shoe_01_2", "shoe_01_3", "shoe_02_1", "shoe_02_2", "shoe_02_3", "shoe_01_1 (copy)", "other_1" })
            {
                WriteImage(name);
            }

            var photoSet = Assert.Single(await _host.ImportAsync("shoe_02_2.png"));

            Assert.Equal(new[] { "shoe_01_1 shoe_01_2 shoe_01_3", "shoe_02_1 shoe_02_2 shoe_02_3" },
                photoSet.Rows.Select(r => string.Join(" ", r.Images.Select(i => i.SourceName))));
            // The product code is expected to be the name of the folder that holds the images.
            Assert.Equal(Path.GetFileName(_host.Folder), photoSet.Project.ProductCode);
        }

        [Fact]
        public async Task ASeriesNumberedByMillisecondTimestampsImportsInTheirOrder()
        {
            // The names are written out of order, and their numbers are too large for an int, so
            // the expected order holds only if they are compared as long numbers.
            foreach (var name in new[] { "shot_1702834568090", "shot_1702834567890", "shot_1702834567990" })
            {
                WriteImage(name);
            }

            var photoSet = Assert.Single(await _host.ImportAsync("shot_1702834567990.png"));

            Assert.Equal("shot_1702834567890 shot_1702834567990 shot_1702834568090",
                string.Join(" ", photoSet.Rows.Single().Images.Select(i => i.SourceName)));
        }

        [Fact]
        public async Task ASeriesWithAGapReportsTheParserStatus()
        {
            // With "a_2_2" absent, row 2 has only columns 1 and 3, so the import must fail and
            // name the parser's RowsLengthDiffers status in its message.
            foreach (var name in new[] { "a_1_1", "a_1_2", "a_1_3", "a_2_1", "a_2_3" })
            {
                WriteImage(name);
            }

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => _host.ImportAsync("a_1_1.png"));
            Assert.Contains("RowsLengthDiffers", error.Message);
        }

        [Fact]
        public async Task AVideoImportsAsItsFrames()
        {
            var file = Path.Combine(_host.Folder, "turn.avi");
            using (var writer = new VideoWriter(file, FourCC.MJPG, 10, new Size(32, 24)))
            {
                // Four frames whose gray level rises from 0 to 180 in steps of 60; the import must
                // number them 0 to 3 in one row and take "turn", the file name without extension,
                // as the product code.
                for (var frame = 0; frame < 4; frame++)
                {
                    using var image = new Mat(24, 32, MatType.CV_8UC3, Scalar.All(frame * 60));
                    writer.Write(image);
                }
            }

            var photoSet = Assert.Single(await _host.ImportAsync("turn.avi"));

            Assert.Equal(new[] { 0, 1, 2, 3 }, photoSet.Rows.Single().Images.Select(i => i.OrderingId));
            Assert.Equal("turn", photoSet.Project.ProductCode);
        }

        private void WriteImage(string name)
        {
            // The shade depends only on the name length; the assertions check names and order, not
            // pixels.
            using var image = new Mat(8, 8, MatType.CV_8UC3, Scalar.All(name.Length * 10));
            Cv2.ImWrite(Path.Combine(_host.Folder, name + ".png"), image);
        }
    }
}
