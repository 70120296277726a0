/*
 * Tiles every photo of the photo set into one atlas image made of equal cells, then encodes that
 * image to a single file. ExportAsync checks the cell size, flattens the rows into one image list
 * and allocates a white canvas for the chosen layout. It then hands each cell, as a sub-matrix
 * view of the canvas, to ExportSingleImage, which loads, orients, filters and resizes one photo
 * into it. GetTargetFile derives the output path, and the existence check, the cleanup and the
 * save step all use it. Any failure deletes the target file before the exception propagates.
 */
namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    using System;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Threading.Tasks;
    using FluentAssertions;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Export.Profiles.Models;
    using Valmetra.Photo3DStudio.Services.Interfaces;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
    using Valmetra.Photo3DStudio.Utility;
    using OpenCvSharp;

    internal class ExportImageAtlasBackgroundProcess : ExportBackgroundProcessBase<ImageAtlasExportProfile>
    {
        private readonly IFileSystem _fileSystem;
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;
        private readonly INotificationService _notificationService;

        public ExportImageAtlasBackgroundProcess(
            PhotoSet photoSet,
            ImageAtlasExportProfile exportProfile,
            IFileSystem fileSystem,
            IProjectsLocationProviderService projectsLocationProviderService,
            INotificationService notificationService) : base(photoSet, exportProfile)
        {
            _fileSystem = fileSystem;
            _projectsLocationProviderService = projectsLocationProviderService;
            _notificationService = notificationService;
        }

        protected override async Task ExportAsync()
        {
            // Cells under 10 pixels on either axis are rejected before anything is allocated, and
            // nothing is written.
            if (ExportProfile.ResolutionX < 10 || ExportProfile.ResolutionY < 10)
            {
                await MessageService.ShowErrorAsync(LanguageService.GetString("Minimal image resolution is 10x10 pixels")).ConfigureAwait(false);
                return;
            }

            try
            {
                var targetResolution = new Size(ExportProfile.ResolutionX, ExportProfile.ResolutionY);
                // Images are flattened row by row, so index i follows the photo set's own
                // row-major order.
                var photoSetImages = PhotoSet.Rows.SelectMany(row => row.Images).ToArray();

                Mat atlasImage;
                switch (ExportProfile.Layout)
                {
                    case AtlasLayout.Multirow:
                        // The grid is kept near square. For 10 images, rows = ceil(sqrt(10)) = 4
                        // and cols = ceil(10 / 4) = 3, so 12 cells are allocated and the last two
                        // stay white.
                        var rows = Convert.ToInt32(Math.Ceiling(Math.Sqrt(photoSetImages.Length)));
                        var cols = Convert.ToInt32(Math.Ceiling((double) photoSetImages.Length / rows));
                        atlasImage = new Mat(new Size(ExportProfile.ResolutionX * cols, ExportProfile.ResolutionY * rows), MatType.CV_8UC3, Scalar.White);
                        for (var i = 0; i < photoSetImages.Length; i++)
                        {
                            // Placement divides by cols rather than rows. Image 9 of the example
                            // above lands at row 3, col 0, inside the 4 allocated rows.
                            var row = i / cols;
                            var col = i % cols;
                            var image = photoSetImages[i];
                            // SubMat shares memory with atlasImage, so copying into it writes
                            // straight into the canvas.
                            ExportSingleImage(image, atlasImage.SubMat(new Rect(new Point(col * ExportProfile.ResolutionX, row * ExportProfile.ResolutionY), targetResolution)));
                        }

                        break;
                    case AtlasLayout.SingleRow:
                        // One row of cells, one cell per image, laid out left to right.
                        atlasImage = new Mat(new Size(ExportProfile.ResolutionX * photoSetImages.Length, ExportProfile.ResolutionY), MatType.CV_8UC3, Scalar.White);
                        for (var i = 0; i < photoSetImages.Length; i++)
                        {
                            var image = photoSetImages[i];
                            ExportSingleImage(image, atlasImage.SubMat(new Rect(new Point(i * ExportProfile.ResolutionX, 0), targetResolution)));
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(ExportProfile.Layout));
                }

                var exportFile = GetTargetFile();
                // The target folder is created on demand, so a fresh root path does not fail the
                // save.
                if (!exportFile.Directory.Exists)
                {
                    exportFile.Directory.Create();
                }

                switch (ExportProfile.ImageFormat)
                {
                    case ImageExportFormat.WebP:
                        // At quality 100 no WebP parameter is passed, which lets OpenCV use its
                        // default lossless encoding.
                        if (ExportProfile.CompressionQuality == 100)
                        {
                            atlasImage.SaveImage(exportFile.FullName);
                        }
                        else
                        {
                            atlasImage.SaveImage(exportFile.FullName, new ImageEncodingParam(ImwriteFlags.WebPQuality, ExportProfile.CompressionQuality));
                        }
                        break;
                    case ImageExportFormat.Png:
                        // PNG is lossless, so CompressionQuality is ignored and the maximum zlib
                        // level 9 trades speed for size.
                        atlasImage.SaveImage(exportFile.FullName, new ImageEncodingParam(ImwriteFlags.PngCompression, 9));
                        break;
                    case ImageExportFormat.Jpg:
                        // JPEG uses the profile's quality plus the optimize flag, which builds
                        // optimized Huffman tables for a smaller file.
                        atlasImage.SaveImage(exportFile.FullName, 
                            new ImageEncodingParam(ImwriteFlags.JpegQuality, ExportProfile.CompressionQuality),
                            new ImageEncodingParam(ImwriteFlags.JpegOptimize, 1));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // On cancellation the file is still saved, with unprocessed cells left white, but
                // the completion notice is suppressed.
                if (!CancellationToken.IsCancellationRequested)
                {
                    // We reached this far and no exception was thrown, export is completed
                    await _notificationService.ShowExportCompleted(exportFile.FullName).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // If deleting the partial file also fails, both exceptions are wrapped together.
                // Otherwise the bare throw rethrows the original with its stack trace intact.
                try
                {
                    CleanupAlreadyExistingItem();
                }
                catch (Exception eCleanup)
                {
                    throw new AggregateException(e, eCleanup);
                }

                throw;
            }
        }

        private void ExportSingleImage(PhotoSetImage image, Mat target)
        {
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The original file is preferred when present, and the raw file is the fallback.
            var fileName = image.HasOriginalImage ? image.OriginalFileName : image.RawFileName;
            var imageFile = _projectsLocationProviderService.GetProjectFile(PhotoSet.Project.Location, fileName);
            var filters = image.PhotoSet.Project.ImageFilters;
            using var mat = new Mat(imageFile.FullName, ImreadModes.Color);
            // Orientation is fixed before filters run, so filters see the image as it is
            // displayed.
            ImageHelper.RotateFlip(mat, image.Rotation, image.IsFlippedVertically);
            
            foreach (var imageFilter in filters)
            {
                imageFilter.ApplyInPlace(mat);
            }

            // The assertion throws if the resized image does not exactly match the cell. That
            // lands in ExportAsync's catch and aborts the whole atlas.
            using var cellImage = ImageHelper.GetResizedImageKeepAspectRatio(mat, ExportProfile.ResolutionX, ExportProfile.ResolutionY);
            target.Size().Should().Be(cellImage.Size());
            cellImage.CopyTo(target);

            // A photo already copied while cancellation arrives is not counted as finished.
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }

            ReportFinishImage();
        }

        protected override bool CheckExportedItemAlreadyExists()
        {
            return GetTargetFile().Exists;
        }

        protected override void CleanupAlreadyExistingItem()
        {
            GetTargetFile().Delete();
        }

        /// <summary>
        /// The name is the image name plus the lowercased format name. ImageName "atlas" with Png
        /// under root "out" gives out/atlas.png.
        /// </summary>
        private IFileInfo GetTargetFile()
        {
            return _fileSystem.FileInfo.FromFileName(_fileSystem.Path.Combine(ExportProfile.RootDirectoryPath, ExportProfile.ImageName + "." + ExportProfile.ImageFormat.ToString().ToLower()));
        }
    }
}
