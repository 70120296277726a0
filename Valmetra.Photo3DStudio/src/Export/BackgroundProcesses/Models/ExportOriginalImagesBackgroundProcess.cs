/*
 * Copies each image's original JPEG and/or raw file from the project into an export directory,
 * naming each copy through the profile's frame name template. ExportAsync starts one copy task per
 * image, numbering images across rows from the stored SingleFrameNumber, then awaits them all
 * together. The profile's raw strategy picks which files go. GetTargetDirectory decides where
 * files land, and the subdirectory option decides whether clashes overwrite or fail. If the run
 * fails, the export subdirectory is deleted. After an uncancelled run the shared counter advances
 * only when the template uses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Catel.Collections;
using Catel.Services;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    /// <summary>
    /// Application exporter
    /// </summary>
    internal class ExportOriginalImagesBackgroundProcess : ExportBackgroundProcessBase<OriginalImagesExportProfile>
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
        /// Process service
        /// </summary>
        private readonly IProcessService _processService;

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
        public ExportOriginalImagesBackgroundProcess(PhotoSet photoSet,
            OriginalImagesExportProfile exportProfile,
            IFileSystem fileSystem,
            IProjectsLocationProviderService projectsLocationProviderService,
            IProcessService processService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService,
            INotificationService notificationService) : base(photoSet, exportProfile)
        {
            _fileSystem = fileSystem;
            _projectsLocationProviderService = projectsLocationProviderService;
            _processService = processService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _notificationService = notificationService;
        }

        /// <summary>
        /// Matches the placeholder written with double braces and optional inner whitespace, for
        /// example "{{ SingleFrameNumber }}"; only its presence decides whether the stored counter
        /// advances.
        /// </summary>
        readonly Regex _singleFrameNumberRegex = new Regex(@"{{\s*SingleFrameNumber\s*}}", RegexOptions.Compiled);

        /// <inheritdoc />
        protected override async Task ExportAsync()
        {
            // The directory is created up front so the concurrent copies can all write into it.
            var targetDir = GetTargetDirectory();
            if (!targetDir.Exists)
            {
                targetDir.Create();
            }

            // Each call to ExportImage starts that image's copy and returns its task, so copies
            // overlap; they are all awaited together below.
            var copyTasks = new HashSet<Task>();
            var imagesInPreviousRows = 0;

            for (int rowIndex = 0; rowIndex < PhotoSet.Rows.Count; rowIndex++)
            {
                var row = PhotoSet.Rows[rowIndex];
                // With a stored counter of 100 and rows of 4 and 2 images, the first row gets
                // 100–103 and the second 104–105.
                var rowStartNumber = _applicationConfigurationProviderService.Configuration.Application.SingleFrameNumber + imagesInPreviousRows;
                // Each image gets base counter plus the count of images in earlier rows plus its
                // index within its own row, so numbers continue across rows.
                copyTasks.AddRange(row.Images.Select((image, index) => ExportImage(image, rowIndex, rowStartNumber + index)));
                imagesInPreviousRows += row.Images.Count();
            }

            try
            {
                // Any failed copy surfaces here, which sends control to the cleanup in the catch
                // block.
                await Task.WhenAll(copyTasks).ConfigureAwait(false);
                if (ExportProfile.ShouldOpenExportedImagesDirectoryOnCompletion)
                {
                    // This runs before the cancellation check, so the directory is opened for a
                    // cancelled export as well.
                    _processService.StartProcess(targetDir.FullName);
                }

                // A cancelled run ends without error, keeps the files already copied, and neither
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
                    // With DontCreate the files already written are left in the root; with the
                    // other options the whole target directory is removed.
                    if (ExportProfile.ShouldCreateSubdirectory != SubdirectoryCreationOption.DontCreate && targetDir.Exists)
                    {
                        targetDir.Delete(recursive: true);
                    }
                }
                catch (Exception eCleanup)
                {
                    // Both the export failure and the cleanup failure are raised together; if
                    // cleanup succeeds, the original exception is rethrown unchanged.
                    throw new AggregateException(e, eCleanup);
                }

                throw;
            }

            #region Local functions

            async Task ExportImage(PhotoSetImage image, int rowIndex, int singleFrameNumber)
            {
                var toExportRaw = false;
                var toExportJpeg = false;

                var rawExportStrategy = ExportProfile.RawExportStrategy;

                // An image skipped here is never reported as finished.
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // JPEG goes when it exists and either the strategy asks for JPEG or there is no
                // raw; for example, an image with both files under PreferJpeg yields only the
                // JPEG.
                if (image.HasOriginalImage &&
                    (
                        rawExportStrategy == OriginalImagesRawExportStrategy.ConvertToJpeg ||
                        rawExportStrategy == OriginalImagesRawExportStrategy.PreferJpeg ||
                        !image.HasRawImage
                    ))
                {
                    toExportJpeg = true;
                }

                // Raw goes when it exists and either the strategy favours raw or there is no
                // original; an image with only a raw file is copied as raw under any strategy.
                if (image.HasRawImage &&
                    (
                        rawExportStrategy == OriginalImagesRawExportStrategy.Both ||
                        rawExportStrategy == OriginalImagesRawExportStrategy.PreferRaw ||
                        !image.HasOriginalImage
                    ))
                {
                    toExportRaw = true;
                }

                // The two copies of one image run one after the other, not in parallel.
                if (toExportJpeg)
                {
                    await CopyImage(image.OriginalFileName);
                }

                if (toExportRaw)
                {
                    await CopyImage(image.RawFileName);
                }

                // Reached for every image that passed the cancellation check, even if neither flag
                // was set.
                ReportFinishImage();

                async Task CopyImage(string sourceFilename)
                {
                    // Both copies of an image use the same template model, so the JPEG and raw
                    // names differ only by the source extension.
                    var templatedName = ExportProfile.GetFrameName(new ExportFrameNameTemplateModel(image, rowIndex, _applicationConfigurationProviderService.Configuration.Application.ImageNumber, singleFrameNumber));
                    var extension = _fileSystem.Path.GetExtension(sourceFilename);
                    var exportFileName = $@"{templatedName}{extension}";

                    var inputFileInfo = _projectsLocationProviderService.GetProjectFile(PhotoSet.Project.Location, sourceFilename);
                    var outputFileInfo = _fileSystem.FileInfo.FromFileName(_fileSystem.Path.Combine(targetDir.FullName, exportFileName));

                    // Writing straight into the root overwrites clashes; inside a subdirectory a
                    // clash fails the export and triggers cleanup.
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

                    // The source is opened read-only with read sharing; Create makes or truncates
                    // the destination.
                    using var inputStream = inputFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
                    using var outputStream = outputFileInfo.Create();
                    await inputStream.CopyToAsync(outputStream);
                }
            }

            #endregion
        }

        /// <summary>
        /// Check if exported images directory exists
        /// </summary>
        protected override bool CheckExportedItemAlreadyExists()
        {
            // Writing into the root never counts as a conflict, since clashing files are
            // overwritten one by one.
            if (ExportProfile.ShouldCreateSubdirectory == SubdirectoryCreationOption.DontCreate)
            {
                return false;
            }

            // Only a directory that exists and holds at least one file directly inside it counts;
            // an empty directory is reused.
            return GetTargetDirectory().Exists
                   && GetTargetDirectory().EnumerateFiles().Any();
        }

        /// <summary>
        /// Attempt to delete exported images directory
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

            // Saved at once, so the next export starts after the numbers used here; for example
            // 100 becomes 111 when ImagesCount is 11.
            _applicationConfigurationProviderService.Configuration.Application.SingleFrameNumber += increment;
            _applicationConfigurationProviderService.SaveChanges();
        }
    }
}
