/*
 * Runs each image-processing filter on a project built from small generated images and checks the
 * resulting preview pixels, the project's filter list and the frame order. Every helper resolves
 * its services from ProgramHost, so the tests go through the services as the program registers
 * them. ApplyAsync answers the filter editor from inside the FilterEditingStarted event with
 * scripted settings and a chosen result. Projects created by CreateProjectAsync are remembered by
 * location and closed and deleted in DisposeAsync. The expected pixels follow from the known
 * colours laid out by CreateImage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Catel.IoC;
using OpenCvSharp;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Models;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.ImageProcessing;
using Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Xunit;

namespace Photo3DStudio.Tests.ImageProcessing
{
    /// <summary>
    /// The image-processing jobs on a photo set of small images made here, through the services
    /// as the program registers them; the filter editor is answered through the service's event.
    /// </summary>
    [Collection("Program")]
    public class ImageProcessingTests : IAsyncLifetime
    {
        /// <summary>
        /// The pixel assertions below depend on these sizes: the dark quarter covers rows 10 to 19
        /// and columns 0 to 19, and green reaches 39 × 5 = 195 in the last column.
        /// </summary>
        private const int Width = 40;
        private const int Height = 20;

        /// <summary>
        /// Filled by CreateProjectAsync; each entry is a project that DisposeAsync must close and
        /// whose data directory it must delete.
        /// </summary>
        private readonly List<string> _projectLocations = new();


        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            var projectManager = ProgramHost.Resolve<IProjectManager>();
            foreach (var location in _projectLocations)
            {
                // Each project is looked up by its stored location, because only the location is
                // kept, and closed before its directory is deleted.
                await projectManager.CloseAsync(projectManager.Projects.First(p => p.Location == location));
                ProgramHost.Resolve<IProjectsLocationProviderService>().GetProjectDataDirectory(location).Delete(true);
            }
        }

        /// <summary>
        /// A new active project with one row of images; image i has blue i × 40, green the column
        /// × 5 and red 100, and is dark (10, 10, 10) in its bottom-left quarter.
        /// </summary>
        private async Task<(Project, PhotoSetImage[])> CreateProjectAsync(int imagesCount = 1)
        {
            var project = await ProgramHost.Resolve<IProjectFactoryService>().InitializeNewEmptyPhotoSetProjectAsync("image processing");
            // The location is recorded right after creation, so a failing import below still
            // leaves the project to be cleaned up.
            _projectLocations.Add(project.Location);
            var photoSet = (PhotoSet)project.ProjectContent;
            for (var i = 0; i < imagesCount; i++)
            {
                // The Mat is disposed after each import, so the import must not keep using it.
                using var mat = CreateImage(i);
                await ProgramHost.Resolve<IPhotoSetContentManagerService>().ImportImageAsync(mat, photoSet, i, 0, $"image{i}", null);
            }

            return (project, photoSet.Rows[0].Images.ToArray());
        }

        private static Mat CreateImage(int index)
        {
            var mat = new Mat(Height, Width, MatType.CV_8UC3);
            for (var y = 0; y < Height; y++)
            {
                for (var x = 0; x < Width; x++)
                {
                    // Vec3b is blue, green, red; for example, pixel (0, 3) of image 0 is (0, 15,
                    // 100), and every pixel with y ≥ 10 and x < 20 is (10, 10, 10).
                    mat.Set(y, x, y >= Height / 2 && x < Width / 2 ? new Vec3b(10, 10, 10) : new Vec3b((byte)(index * 40), (byte)(x * 5), 100));
                }
            }

            return mat;
        }

        /// <summary>
        /// Applies the filter as the ribbon does; the editor (if the filter has one) changes the
        /// settings and finishes with the given result.
        /// </summary>
        private static async Task ApplyAsync(FilterBase filter, Action<FilterBase>? edit = null, bool editorResult = true)
        {
            var imageProcessingService = ProgramHost.Resolve<IImageProcessingService>();
            // Runs when the service opens the editor: it edits the filter the service hands over,
            // not necessarily the one passed in, then ends editing with editorResult so
            // ApplyFilterToActiveProject can go on.
            void OnEditingStarted(FilterBase editedFilter)
            {
                edit?.Invoke(editedFilter);
                imageProcessingService.SignalFilterEditorFinished(editorResult);
            }

            // Subscribed before the apply starts so the editing event cannot be missed; filters
            // that open no editor simply never call it.
            imageProcessingService.FilterEditingStarted += OnEditingStarted;
            try
            {
                await imageProcessingService.ApplyFilterToActiveProject(filter);
            }
            finally
            {
                // Removed even when applying throws, so this handler cannot answer the editor for
                // a later apply.
                imageProcessingService.FilterEditingStarted -= OnEditingStarted;
            }
        }

        private static Mat Preview(PhotoSetImage image) =>
            ProgramHost.Resolve<IPhotoSetContentManagerService>().GetCurrentPreviewImage(image);

        [Fact]
        public async Task BrightnessContrastAddsBrightnessAfterScalingByContrast()
        {
            var (_, images) = await CreateProjectAsync();

            await ApplyAsync(new BrightnessContrastFilter(), f =>
            {
                ((BrightnessContrastFilter)f).ContrastChange = 2;
                ((BrightnessContrastFilter)f).BrightnessChange = 7;
            });

            using var preview = Preview(images[0]);
            // At (1, 3) of image 0 each channel is scaled by 2 and then raised by 7: blue 0 → 7,
            // green 15 → 37, red 100 → 207.
            Assert.Equal(new Vec3b(7, 2 * 5 * 3 + 7, 207), preview.Get<Vec3b>(1, 3));
            // The dark corner pixel becomes 10 × 2 + 7 = 27 in every channel.
            Assert.Equal(new Vec3b(27, 27, 27), preview.Get<Vec3b>(Height - 1, 0));
        }

        [Fact]
        public async Task FirstFilterReportsTheNewCurrentPreviewAndThumbnailToTheFilesWatcher()
        {
            var (_, images) = await CreateProjectAsync();
            using IProjectFilesWatcherService watcher = ProgramHost.Resolve<ITypeFactory>().CreateInstanceWithParametersAndAutoCompletion<ProjectFilesWatcherService>();
            // A concurrent queue, because the watcher can raise its event from another thread
            // while this test polls.
            var changed = new ConcurrentQueue<string>();
            watcher.ProjectFileChanged += (_, args) => changed.Enqueue(args.FileName);

            await ApplyAsync(new BrightnessContrastFilter(), f => ((BrightnessContrastFilter)f).BrightnessChange = 10);

            var expected = new[] { images[0].CurrentPreviewFileName, images[0].CurrentThumbnailFileName };
            // Polls for up to 50 × 100 ms = 5 s until both file names have been reported, since
            // the watcher reports them asynchronously.
            for (var i = 0; i < 50 && !expected.All(changed.Contains); i++)
            {
                await Task.Delay(100);
            }

            // Passes when the expected names are among the changed ones; extra changed files do
            // not fail the test.
            Assert.Subset(changed.ToHashSet(), expected.ToHashSet());
        }

        [Fact]
        public async Task SharpeningRaisesTheContrastOfEdgesOnly()
        {
            var (_, images) = await CreateProjectAsync();

            await ApplyAsync(new SharpeningFilter(), f => ((SharpeningFilter)f).SharpeningChange = 1);

            using var preview = Preview(images[0]);
            // Beside the edge of the dark quarter, the dark side gets darker and the light side lighter.
            Assert.Equal(0, preview.Get<Vec3b>(Height - 1, Width / 2 - 1).Item2);
            Assert.True(preview.Get<Vec3b>(Height - 1, Width / 2).Item2 > 100);
            // Far from the edge, at (2, 30), the flat area stays (0, 150, 100).
            Assert.Equal(new Vec3b(0, 5 * 30, 100), preview.Get<Vec3b>(2, 30));
        }

        [Fact]
        public async Task ColorLevelsStretchEachChannelToItsOccupiedRange()
        {
            var (_, images) = await CreateProjectAsync(2);
            // A fresh copy of image 1 supplies the histograms, so the levels are computed from
            // that image's known ranges and not read back from the project.
            using var source = CreateImage(1);

            // The filter applies to both images of the project, but only image 1 is checked,
            // because its ranges match the histograms used.
            await ApplyAsync(new ColorLevelsFilter(), f => ((ColorLevelsFilter)f).AdjustLevelsAutomatically(ImageHelper.GetHistograms(source)));

            using var preview = Preview(images[1]);
            // Blue 10..40, green 0..195 and red 10..100 become 0..255: green 5 → 7, 10 → 13.
            Assert.Equal(new Vec3b(255, 7, 255), preview.Get<Vec3b>(0, 1));
            Assert.Equal(new Vec3b(255, 255, 255), preview.Get<Vec3b>(Height - 1, Width - 1));
            Assert.Equal(new Vec3b(0, 13, 0), preview.Get<Vec3b>(Height - 1, 0));
        }

        [Fact]
        public async Task CropKeepsTheRectangleAndRefusesOneTooSmall()
        {
            var (project, images) = await CreateProjectAsync();

            // The 5 × 5 rectangle is rejected, so the filter list stays empty.
            await ApplyAsync(new CropFilter(), f => ((CropFilter)f).CropRectAbsolute = new Rect(0, 0, 5, 5));
            Assert.Empty(project.ImageFilters);

            await ApplyAsync(new CropFilter(), f =>
            {
                ((CropFilter)f).CropRectAbsolute = new Rect(10, 10, 20, 10);
                ((CropFilter)f).CropRectRelative = new Rect2d(0.25, 0.5, 0.5, 0.5);
            });

            using var preview = Preview(images[0]);
            Assert.Equal(new Size(20, 10), preview.Size());
            // The preview's origin is source pixel (10, 10), which lies in the dark quarter.
            Assert.Equal(new Vec3b(10, 10, 10), preview.Get<Vec3b>(0, 0));
            // The preview's last pixel, (9, 19), is source pixel (19, 29), just right of the dark
            // quarter, so its green is 29 × 5.
            Assert.Equal(new Vec3b(0, 5 * 29, 100), preview.Get<Vec3b>(9, 19));
        }

        [Fact]
        public async Task WatermarkIsDrawnAtItsPositionWithItsScaleAndOpacity()
        {
            var (project, images) = await CreateProjectAsync();
            var watermarkPath = ProgramHost.Resolve<IProjectsLocationProviderService>().GetProjectFile(project.Location, "watermark.png").FullName;
            using (var watermark = new Mat(4, 4, MatType.CV_8UC3, new Scalar(0, 0, 250)))
            {
                // The file is written into the project's own folder, so deleting the project data
                // in DisposeAsync also removes it.
                watermark.SaveImage(watermarkPath);
            }

            await ApplyAsync(new WatermarkFilter(), f =>
            {
                var filter = (WatermarkFilter)f;
                filter.WatermarkPath = watermarkPath;
                filter.Position = WatermarkPosition.BottomRight;
                filter.Scale = 0.25;
                filter.Opacity = 0.5;
            });

            using var preview = Preview(images[0]);
            // A 10 × 10 square in the bottom-right corner, half way between the image and red 250.
            Assert.Equal(new Vec3b(0, 5 * 30 / 2, 175), preview.Get<Vec3b>(Height - 10, Width - 10));
            // One column to the left of the square the pixel is untouched, so the square's left
            // edge is column 30.
            Assert.Equal(new Vec3b(0, 5 * 29, 100), preview.Get<Vec3b>(Height - 10, Width - 11));
            // One row above the square the pixel is untouched as well, so its top edge is row 10.
            Assert.Equal(new Vec3b(0, 5 * 35, 100), preview.Get<Vec3b>(Height - 11, Width - 5));
        }

        [Fact]
        public async Task ReverseOrderAndSetFirstImageReorderTheFramesAndUndoRestoresThem()
        {
            var (project, images) = await CreateProjectAsync(4);
            var row = ((PhotoSet)project.ProjectContent).Rows[0];
            // Reads the frame order as the last character of each SourceName, for example "image2"
            // gives '2'.
            string Order() => string.Concat(row.Images.Select(i => i.SourceName.Last()));

            await ApplyAsync(new ReverseOrderFilter());
            // Reversing the four frames 0123 gives 3210.
            Assert.Equal("3210", Order());

            // Created through the type factory with the id of image 1, so its other constructor
            // arguments are filled in from the registered services.
            var setFirstImage = ProgramHost.Resolve<ITypeFactory>().CreateInstanceWithParametersAndAutoCompletion<SetFirstImageFilter>(images[1].Id);
            await ApplyAsync(setFirstImage);
            // Moving image 1 to the front of 3210 keeps the cyclic order and gives 1032.
            Assert.Equal("1032", Order());
            Assert.True(project.ImageFilters.All(f => f.AffectsOrder));

            // The filters are saved with the project.
            var saved = (Project)await ProgramHost.Resolve<IProjectReader>().ReadAsync(project.Location);
            // Re-reading the project shows the filters stored in the order they were applied, and
            // that the chosen image id is kept.
            Assert.Equal(images[1].Id, Assert.IsType<SetFirstImageFilter>(saved.ImageFilters[1]).NewFirstImageId);
            Assert.IsType<ReverseOrderFilter>(saved.ImageFilters[0]);

            var imageProcessingService = ProgramHost.Resolve<IImageProcessingService>();
            await imageProcessingService.PopFilterFromActiveProject();
            // Popping the last filter undoes only SetFirstImage, which brings back the reversed
            // order.
            Assert.Equal("3210", Order());
            await imageProcessingService.PopFilterFromActiveProject();
            // Popping again undoes the reverse as well, which restores the imported order.
            Assert.Equal("0123", Order());
        }

        [Fact]
        public async Task UndoTakesTheLastFilterOffAndRestoreOriginalsAllOfThemAndThePreviewsFollow()
        {
            var (project, images) = await CreateProjectAsync();
            var imageProcessingService = ProgramHost.Resolve<IImageProcessingService>();
            await ApplyAsync(new BrightnessContrastFilter(), f => ((BrightnessContrastFilter)f).BrightnessChange = 20);
            await ApplyAsync(new BrightnessContrastFilter(), f => ((BrightnessContrastFilter)f).BrightnessChange = 30);

            await imageProcessingService.PopFilterFromActiveProject();
            Assert.Single(project.ImageFilters);
            using (var preview = Preview(images[0]))
            {
                // Only the +20 filter remains, so (0, 3) is (0, 15, 100) raised by 20 in each
                // channel.
                Assert.Equal(new Vec3b(20, 20 + 5 * 3, 120), preview.Get<Vec3b>(0, 3));
            }

            await imageProcessingService.ClearFiltersListFromActiveProject();
            Assert.Empty(project.ImageFilters);
            using (var preview = Preview(images[0]))
            {
                // With no filters left the preview shows the imported pixel again.
                Assert.Equal(new Vec3b(0, 5 * 3, 100), preview.Get<Vec3b>(0, 3));
            }
        }

        [Fact]
        public async Task CancelledEditorLeavesTheImagesAsTheyWere()
        {
            var (project, images) = await CreateProjectAsync();

            // The editor ends with a false result after changing the brightness, which cancels the
            // apply.
            await ApplyAsync(new BrightnessContrastFilter(), f => ((BrightnessContrastFilter)f).BrightnessChange = 50, editorResult: false);

            Assert.Empty(project.ImageFilters);
            // The service's editor flag must also be cleared after a cancelled edit, not only
            // after a confirmed one.
            Assert.False(ProgramHost.Resolve<IImageProcessingService>().IsFilterEditorOpened);
            using var preview = Preview(images[0]);
            Assert.Equal(new Vec3b(0, 5 * 3, 100), preview.Get<Vec3b>(0, 3));
        }
    }
}
