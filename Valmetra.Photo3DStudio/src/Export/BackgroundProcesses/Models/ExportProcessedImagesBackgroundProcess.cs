/*
 * Renders every image of a photo set to a resized file in WebP, PNG or JPEG. Each image is loaded,
 * rotated or flipped, run through the project's filters, scaled to the profile resolution and
 * encoded. Rows are processed one after another, and the images within a row in parallel up to the
 * configured degree. The frame name template names the outputs, and images are numbered across
 * rows from the stored SingleFrameNumber. A failure deletes the export subdirectory. After an
 * uncancelled run the shared counter advances only when the template contains its placeholder.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Catel;
using Catel.Data;
using Catel.Logging;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    /// <summary>
    /// Application exporter
    /// </summary>
    internal class ExportProcessedImagesBackgroundProcess : ExportBackgroundProcessBase<ProcessedImagesExportProfile>
    {
        /// <summary>
        /// Applcation file system
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Projects location provider service
        /// </summary>
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;


        /// <summary>
        /// Application configura tion provider service
        /// </summary>
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;

        /// <summary>
        /// Used only after a completed, uncancelled export, to announce the target directory.
        /// </summary>
        private readonly INotificationService _notificationService;

        /// <summary>
        /// Photoset exporter constructor
        /// </summary>
        public ExportProcessedImagesBackgroundProcess(PhotoSet photoSet,
            ProcessedImagesExportProfile exportProfile,
            IFileSystem fileSystem,
            IProjectsLocationProviderService projectsLocationProviderService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService,
            INotificationService notificationService) : base(photoSet, exportProfile)
        {
            _fileSystem = fileSystem;
            _projectsLocationProviderService = projectsLocationProviderService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _notificationService = notificationService;
        }
    
        /// <summary>
        /// Detects the SingleFrameNumber placeholder, with optional whitespace inside the double
        /// braces; UpdateSingleFrameNumber uses it to decide whether to advance the stored counter.
        /// </summary>
        readonly Regex _singleFrameNumberRegex = new Regex(@"{{\s*SingleFrameNumber\s*}}");

        /// <inheritdoc />
        protected override async Task ExportAsync()
        {
            // A profile under 10 pixels in either dimension only shows an error and returns
            // without throwing, so no directory is created and no counter changes.
            if (ExportProfile.ResolutionX < 10 || ExportProfile.ResolutionY < 10)
            {
                await MessageService.ShowErrorAsync(
                    LanguageService.GetString("Minimal image resolution is 10x10 pixels")).ConfigureAwait(false);
                return;
            }

            // Created before any worker runs so parallel saves share one existing directory.
            var targetDir = GetTargetDirectory();
            if (!targetDir.Exists)
            {
                targetDir.Create();
            }

            try
            {
                // Rows are handled in sequence; each Parallel.ForEach blocks until its row is
                // done, so a later row never starts early.
                for (int rowIndex = 0; rowIndex < PhotoSet.Rows.Count; rowIndex++)
                {
                    var row = PhotoSet.Rows[rowIndex];

                    // Each row continues numbering after the images of the previous rows; the
                    // stored counter advances only after the whole export.
                    int singleFrameNumber = _applicationConfigurationProviderService.Configuration.Application.SingleFrameNumber
                        + PhotoSet.Rows.Take(rowIndex).Sum(r => r.Images.Count());

                    // A failure inside any worker makes Parallel.ForEach throw an
                    // AggregateException, which reaches the catch block below.
                    Parallel.ForEach(row.Images,
                        new ParallelOptions { MaxDegreeOfParallelism = _applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism },
                        (image, state, index) =>
                        {
                            // Cancellation does not stop the loop; each remaining image returns
                            // here without work or progress report.
                            if (CancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            // Images without an original are rendered from the raw file instead.
                            var originalFileName = image.HasOriginalImage ? image.OriginalFileName : image.RawFileName; 

                            // The long index is the image's position within its row, so with a row
                            // start of 104 the third image is numbered 106.
                            var templatedName = ExportProfile.GetFrameName(new ExportFrameNameTemplateModel(image, rowIndex, _applicationConfigurationProviderService.Configuration.Application.ImageNumber, singleFrameNumber + (int)index));

                            // The extension is the lowercased enum name, giving ".webp", ".png" or
                            // ".jpg".
                            var exportFileName = $@"{templatedName}.{ExportProfile.ImageFormat.ToString().ToLower()}";

                            var inputFileInfo = _projectsLocationProviderService.GetProjectFile(PhotoSet.Project.Location, originalFileName);
                            var outputFileInfo = _fileSystem.FileInfo.FromFileName(_fileSystem.Path.Combine(targetDir.FullName, exportFileName));

                            // Clashes are overwritten when writing into the root; inside a
                            // subdirectory a clash fails the export and triggers cleanup.
                            if (outputFileInfo.Exists)
                            {
                                if (ExportProfile.ShouldCreateSubdirectory == SubdirectoryCreationOption.DontCreate)
                                {
                                    outputFileInfo.Delete();
                                }
                                else
                                {
                                    throw new IOException("File already exists");
                                }
                            }

                            // The project's filters are applied in their list order, each changing
                            // the same matrix in place.
                            var filters = image.PhotoSet.Project.ImageFilters;

                            // The file is decoded as a colour image and disposed once the resized
                            // copy is saved.
                            using (var imgLoaded = new Mat(inputFileInfo.FullName, ImreadModes.Color))
                            {
                                // Rotation and flip come before filtering and resizing, so filters
                                // see the image in its final orientation.
                                imgLoaded.RotateFlip(image.Rotation, image.IsFlippedVertically);

                                foreach (var filter in filters)
                                {
                                    filter.ApplyInPlace(imgLoaded);
                                }

                                // The resized image is a separate matrix, disposed on its own
                                // after saving.
                                using (var img = imgLoaded.GetResizedImageKeepAspectRatio(ExportProfile.ResolutionX, ExportProfile.ResolutionY))
                                {
                                    switch (ExportProfile.ImageFormat)
                                    {
                                        case ImageExportFormat.WebP:
                                            // At quality 100 no WebP quality parameter is passed;
                                            // any other value is passed through as the WebP
                                            // quality.
                                            if (ExportProfile.CompressionQuality == 100)
                                            {
                                                img.SaveImage(outputFileInfo.FullName);
                                            }
                                            else
                                            {
                                                img.SaveImage(outputFileInfo.FullName,
                                                    new ImageEncodingParam(ImwriteFlags.WebPQuality, ExportProfile.CompressionQuality));
                                            }
                                            break;
                                        case ImageExportFormat.Png:
                                            // PNG always uses compression level 9, the highest in
                                            // OpenCV's 0–9 range, and ignores CompressionQuality.
                                            img.SaveImage(outputFileInfo.FullName,
                                                new ImageEncodingParam(ImwriteFlags.PngCompression, 9));
                                            break;
                                        case ImageExportFormat.Jpg:
                                            // JPEG uses the profile quality and also asks the
                                            // encoder for optimized output.
                                            img.SaveImage(outputFileInfo.FullName,
                                                new ImageEncodingParam(ImwriteFlags.JpegQuality, ExportProfile.CompressionQuality),
                                                new ImageEncodingParam(ImwriteFlags.JpegOptimize, 1)
                                                );
                                            break;
                                        default:
                                            // Any format other than the three handled here fails
                                            // the whole export.
                                            throw new ArgumentOutOfRangeException();
                                    }

                                    // A file saved after cancellation is kept but not reported as
                                    // finished.
                                    if (!CancellationToken.IsCancellationRequested)
                                    {
                                        ReportFinishImage();
                                    }
                                }
                            }
                        });
                }

                // A cancelled run ends without error, keeps the files already written, and neither
                // advances the counter nor notifies.
                if (!CancellationToken.IsCancellationRequested)
                {
                    UpdateSingleFrameNumber(PhotoSet.ImagesCount);
                    await _notificationService.ShowExportCompleted(targetDir.FullName).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                try
                {
                    // Removes the target directory only in subdirectory modes; with DontCreate the
                    // files already saved stay in the root.
                    CleanupAlreadyExistingItem();
                }
                catch (Exception eCleanup)
                {
                    // Both exceptions are raised together if cleanup fails; otherwise the original
                    // is rethrown unchanged.
                    throw new AggregateException(e, eCleanup);
                }

                throw;
            }
        }

        /// <summary>
        /// Check if processed images directory exists
        /// </summary>
        protected override bool CheckExportedItemAlreadyExists()
        {
            // Writing into the root never counts as a conflict, since clashing files are
            // overwritten one by one.
            if (ExportProfile.ShouldCreateSubdirectory == SubdirectoryCreationOption.DontCreate)
            {
                return false;
            }

            // Only a directory that exists and holds at least one file directly inside it counts
            // as an existing export.
            return GetTargetDirectory().Exists
                   && GetTargetDirectory().EnumerateFiles().Any();
        }

        /// <summary>
        /// Attempt to delete processed images directory
        /// </summary>
        protected override void CleanupAlreadyExistingItem()
        {
            if (ExportProfile.ShouldCreateSubdirectory == SubdirectoryCreationOption.DontCreate)
            {
                return;
            }

            GetTargetDirectory().Delete(recursive: true);
        }

        /// <summary>
        /// Gets target directory
        /// </summary>
        /// <returns>IDirectoryInfo target directory</returns>
        private IDirectoryInfo GetTargetDirectory()
        {
            // Create puts files in RootDirectoryPath/ImageName; every other option uses
            // RootDirectoryPath itself.
            return _fileSystem.DirectoryInfo.FromDirectoryName(
                ExportProfile.ShouldCreateSubdirectory == SubdirectoryCreationOption.Create
                    ? _fileSystem.Path.Combine(ExportProfile.RootDirectoryPath, ExportProfile.ImageName)
                    : ExportProfile.RootDirectoryPath);
        }

        private void UpdateSingleFrameNumber(int increment)
        {
            // Without the placeholder the counter stays put, so exports that ignore it consume no
            // numbers.
            if (_singleFrameNumberRegex.Match(ExportProfile.FrameNameTemplate).Length == 0)
            {
                return;
            }

            // Adds the photo set's image count and saves at once, so the next export continues
            // after this one's numbers.
            _applicationConfigurationProviderService.Configuration.Application.SingleFrameNumber += increment;
            _applicationConfigurationProviderService.SaveChanges();
        }
    }
}
