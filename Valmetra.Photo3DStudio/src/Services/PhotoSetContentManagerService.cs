/*
 * Brings images into a photo set project from an image file on disk, from an already decoded
 * OpenCV matrix, or from a camera image set, and removes, re-renders and cleans up their files.
 * Each import creates a random image id, writes the original (and for camera sets the raw) file
 * into the project, renders an original preview and thumbnail, and only then adds the image to the
 * photo set through the dispatcher. Removal first takes the image out of the photo set on the
 * dispatcher, then deletes its files on a worker thread. Preview regeneration starts from the
 * original preview, applies rotation, flip and the project's filters, and writes the current
 * preview and thumbnail. File locations for every image come from its name properties resolved
 * through the projects location provider, so removal, regeneration and cleanup all depend on the
 * same file list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Abstractions;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Catel.IoC;
using Catel.Services;
using FluentAssertions;
using OpenCvSharp;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Serilog;

namespace Valmetra.Photo3DStudio.Services
{
    /// <summary>
    /// Service for loading and saving the photo set.
    /// </summary>
    /// <remarks>
    /// The main purpose is encapsulating all the casting from <see cref="Project"/> into <see cref="PhotoSet"/>,
    /// since this dependency/injection is required when updating UI.
    /// </remarks>
    internal class PhotoSetContentManagerService : IPhotoSetContentManagerService
    {
        /// <summary>
        /// Resolves project files, the project data directory and the project configuration file
        /// from a project location.
        /// </summary>
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;
        /// <summary>
        /// Supplies the maximum preview and thumbnail sizes used whenever an image is resized.
        /// </summary>
        private readonly IApplicationConfigurationProviderService _settingsProvider;
        /// <summary>
        /// Runs every change to a photo set's rows through the dispatcher, while file work stays
        /// off it.
        /// </summary>
        private readonly IDispatcherService _dispatcherService;
        /// <summary>
        /// Supplies the projects that the cleanup walks through.
        /// </summary>
        private readonly IProjectManager _projectManager;

        public PhotoSetContentManagerService(
            IProjectsLocationProviderService projectsLocationProviderService,
            IApplicationConfigurationProviderService settingsProvider,
            IDispatcherService dispatcherService,
            IProjectManager projectManager)
        {
            _projectsLocationProviderService = projectsLocationProviderService;
            _settingsProvider = settingsProvider;
            _dispatcherService = dispatcherService;
            _projectManager = projectManager;
        }

        /// <summary>
        /// Path.GetRandomFileName returns a random name in 8.3 form that already contains a dot,
        /// such as "ab12cd34.ef5", so a file built from it reads "ab12cd34.ef5.jpg".
        /// </summary>
        private static string GenerateImageId()
        {
            return Path.GetRandomFileName();
        }

        /// <summary>
        /// Rewinds the source before copying because callers have just filled or read it;
        /// FileMode.Create truncates an existing file. The source stream is left open for the
        /// caller to dispose.
        /// </summary>
        private static async Task InitializeOriginalImageFile(Stream originalImageStream, IFileInfo file)
        {
            using var originalCopyStream = file.Open(FileMode.Create, FileAccess.Write);
            originalImageStream.Position = 0;
            await originalImageStream.CopyToAsync(originalCopyStream).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the whole file into memory once and uses those bytes both to decode the preview
        /// and to write the project copy, so the source file is opened only once.
        /// </summary>
        public async Task ImportImageAsync(
            IFileInfo file,
            PhotoSet photoSet,
            int imageOrderingId, int rowIndex)
        {
            var imageId = GenerateImageId();
            // The format comes from the file extension with its dot removed, so ".jpg" becomes
            // "jpg"; with no raw format only the original file is returned.
            var (originalFile, _) = GeneratePhotoSetImageFilesInfo(photoSet.Project.Location, imageId, new GeneralImageFormat(file.Extension.Replace(".", string.Empty)), null);

            // The capacity is only a starting size; the stream grows as needed, so an 8 MB file
            // starts with 2 MB plus 128 bytes and is then expanded.
            using var originalImageMemoryStream = new MemoryStream((int)(file.Length / 4) + 128);  // 1/4 - JPEG can give me this compression level modesty speaking; + 128 bytes - header
            using (var fs = file.Open(FileMode.Open, FileAccess.Read))
            {
                await fs.CopyToAsync(originalImageMemoryStream).ConfigureAwait(false);
            }

            var img = new PhotoSetImage
            {
                PhotoSet = photoSet,

                Id = imageId,
                OrderingId = imageOrderingId,

                SourceName = Path.GetFileNameWithoutExtension(file.Name),

                OriginalFileName = originalFile.Name,
                RawFileName = null,

                Rotation = PhotoSetImageRotation.Rotate0,
                IsFlippedVertically = false
            };

            originalImageMemoryStream.Position = 0;
            // ToArray copies the whole buffer whatever the position; the bytes are decoded as a
            // three-channel colour image.
            using var mat = Mat.FromImageData(originalImageMemoryStream.ToArray(), ImreadModes.Color);
            // The previews and the original copy are written before the image is added, so once it
            // appears in the photo set its files already exist on disk.
            InitializeOriginalPreview(img, mat);

            await InitializeOriginalImageFile(originalImageMemoryStream, originalFile).ConfigureAwait(false);
            await AddImageToPhotoSetAsync(photoSet, img, rowIndex, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Encodes the given matrix as WebP into the project; a null settings group falls back to
        /// no rotation and no flip.
        /// </summary>
        public async Task ImportImageAsync(
            Mat mat,
            PhotoSet photoSet,
            int imageOrderingId, int rowIndex,
            string sourceName,
            PhotoShootingSettingsGroup settings)
        {
            var imageId = GenerateImageId();
            var fileFormat = GeneralImageFormat.WebP;
            var (originalFile, _) = GeneratePhotoSetImageFilesInfo(photoSet.Project.Location, imageId, fileFormat, null);

            var img = new PhotoSetImage
            {
                PhotoSet = photoSet,

                Id = imageId,
                OrderingId = imageOrderingId,

                SourceName = sourceName,

                OriginalFileName = originalFile.Name,
                RawFileName = null,

                Rotation = settings?.ImageRotation ?? PhotoSetImageRotation.Rotate0,
                IsFlippedVertically = settings?.FlipVertically ?? false
            };

            // Passes 100, the top of OpenCV's WebP quality scale, as the encoding quality.
            mat.SaveImage(originalFile.FullName, new ImageEncodingParam(ImwriteFlags.WebPQuality, 100));
            InitializeOriginalPreview(img, mat);

            await AddImageToPhotoSetAsync(photoSet, img, rowIndex, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts one or two camera images, at most one of a raw format and one of a general
        /// format, and stores each in its own project file.
        /// </summary>
        public async Task ImportCameraImageSetAsync(
            CameraImageSet imageSet,
            PhotoSet photoSet, 
            int imageOrderingId, int rowIndex,
            int turntablePosition, int cranePosition,
            bool isReshoot,
            PhotoShootingSettingsGroup settings)
        {
            // Anything other than one or two images is rejected before any file is created.
            if (imageSet.Images.Count != 1 && imageSet.Images.Count != 2)
            {
                throw new ArgumentException($"Received unexpected amount of images from camera: {imageSet.Images.Count}");
            }

            var imageId = GenerateImageId();

            // SingleOrDefault throws if two images share one of these format kinds, so the check
            // below only sees sets with at most one of each.
            var rawImage = imageSet.Images.SingleOrDefault(i => i.Format is RawImageFormat);
            var jpegImage = imageSet.Images.SingleOrDefault(i => i.Format is GeneralImageFormat);
            // The two variables are equal only when both are null, that is when no image has a raw
            // or a general format.
            if (rawImage == jpegImage)
            {
                throw new ArgumentException($"Received two images of the same format {imageSet.Images[0].Format} from camera.");
            }

            // A file is produced only for the formats present: a JPEG plus raw pair gives two
            // files, a raw-only set gives a null original file.
            var (originalFile, rawFile) = GeneratePhotoSetImageFilesInfo(
                photoSet.Project.Location, 
                imageId, 
                jpegImage?.Format, 
                rawImage?.Format);

            // Unlike the other imports, settings is dereferenced without a null check, so callers
            // must pass a settings group.
            var img = new PhotoSetImage
            {
                PhotoSet = photoSet,

                Id = imageId,
                OrderingId = imageOrderingId,

                SourceName = imageSet.ImageNameFromCamera,

                OriginalFileName = originalFile?.Name,
                RawFileName = rawFile?.Name,

                Rotation = settings.ImageRotation,
                IsFlippedVertically = settings.FlipVertically,

                TurntablePositionWhenImageWasTaken = turntablePosition,
                CranePositionWhenImageWasTaken = cranePosition,
            };

            // The preview is decoded from the JPEG when there is one, otherwise from the raw
            // image; the chosen stream is disposed when this block ends.
            using (var previewSourceStream = (jpegImage ?? rawImage!).Stream)
            {
                using var originalImageMemoryStream = new MemoryStream((int)(previewSourceStream.Length / 4) + 128);  // 1/4 - JPEG can give me this compression level modesty speaking; + 128 bytes - header
                await previewSourceStream.CopyToAsync(originalImageMemoryStream).ConfigureAwait(false);

                originalImageMemoryStream.Position = 0;
                {
                    using var mat = Mat.FromImageData(originalImageMemoryStream.ToArray(), ImreadModes.Color);
                    InitializeOriginalPreview(img, mat);

                    // The same bytes become the original file when a JPEG exists, or the raw file
                    // in a raw-only set, where OriginalFileName stays null.
                    await InitializeOriginalImageFile(originalImageMemoryStream, jpegImage != null ? originalFile : rawFile).ConfigureAwait(false);
                }
            }

            // With both formats present the JPEG was written above, so the raw stream is copied
            // here; InitializeOriginalImageFile rewinds it first, and it is rewound again after
            // the copy.
            if (jpegImage != null && rawImage != null)
            {
                await InitializeOriginalImageFile(rawImage.Stream, rawFile).ConfigureAwait(false);
                rawImage.Stream.Position = 0;
            }

            await AddImageToPhotoSetAsync(photoSet, img, rowIndex, isReshoot).ConfigureAwait(false);
        }

        /// <summary>
        /// When normalize is set, the ordering ids in every row are renumbered after the removal.
        /// </summary>
        public async Task RemoveSingleImageAsync(PhotoSetImage image, bool normalize)
        {
            await RemoveSingleImageInternalAsync(image).ConfigureAwait(false);

            if (normalize)
            {
                NormalizeImageOrder(image.PhotoSet);
            }
        }

        /// <summary>
        /// Clears the project's image filters before removing every image one at a time.
        /// </summary>
        public async Task RemoveAllImagesAsync(PhotoSet photoSet)
        {
            photoSet.Project.ImageFilters.Clear();

            // Both collections are copied to arrays because each removal changes the rows and
            // their image lists during the loop.
            foreach (var row in photoSet.Rows.ToArray())
            {
                foreach (var image in row.Images.ToArray())
                {
                    await RemoveSingleImageInternalAsync(image).ConfigureAwait(false);
                }
            }

            // FluentAssertions throws if any row is left, so removing the last image of a row is
            // expected to drop that row.
            photoSet.Rows.Should().BeEmpty();
        }

        /// <summary>
        /// Always starts from the original preview rather than the full original, so the result is
        /// limited to the preview size.
        /// </summary>
        public void RegeneratePreviewsForImage(PhotoSetImage image)
        {
            var imageFiles = GetPhotoSetImageFilesStructured(image);

            var filters = image.PhotoSet.Project.ImageFilters;
            using var mat = new Mat(imageFiles.OriginalPreview.FullName, ImreadModes.Color);
            // Rotation and flip come first, then each filter in list order works on the same
            // matrix in place.
            ImageHelper.RotateFlip(mat, image.Rotation, image.IsFlippedVertically);
            
            foreach (var filter in filters)
            {
                filter.ApplyInPlace(mat);
            }

            // The thumbnail is resized from the filtered matrix, so it always matches the current
            // preview.
            mat.SaveImage(imageFiles.CurrentPreview.FullName);

            // The thumbnail is fitted inside a square of the configured maximum size on both axes.
            var maxThumbnailSize = _settingsProvider.Configuration.Preview.ThumbnailMaxSize;
            using var resizedMat = ImageHelper.GetResizedImageFitMaxSize(mat, 
                maxThumbnailSize, maxThumbnailSize, 
                InterpolationFlags.Area);
            resizedMat.SaveImage(imageFiles.CurrentThumbnail.FullName);
        }

        /// <summary>
        /// Falls back to the original preview when no current preview has been written yet; the
        /// caller owns and must dispose the returned matrix.
        /// </summary>
        public Mat GetCurrentPreviewImage(PhotoSetImage image)
        {
            var imageFiles = GetPhotoSetImageFilesStructured(image);
            return imageFiles.CurrentPreview.Exists 
                ? new Mat(imageFiles.CurrentPreview.FullName, ImreadModes.Color) 
                : new Mat(imageFiles.OriginalPreview.FullName, ImreadModes.Color);
        }

        /// <summary>
        /// Deletes all files in the data directory of each known project that belong neither to its images nor to its configuration.
        /// </summary>
        public void CleanUnrelatedProjectFiles()
        {
            Log.Information("Starting cleanup of unrelated project files");

            
            // For each photo set project we know of, remove every file in its data directory
            // that is not related to its images or its configuration.
            foreach (var project in _projectManager.Projects)
            {
                // Projects whose content is not a photo set are skipped; the cast to Project
                // throws for any other project type.
                if (((Project)project).ProjectContent is not PhotoSet photoSet)
                {
                    continue;
                }

                Log.Information("Cleaning unrelated files for project {Project}", project.Location);

                // The names to keep are every file of every image plus the project configuration
                // file.
                var filesLeftPostCleaning = photoSet.Rows
                    .SelectMany(row => 
                        row.Images.SelectMany(GetPhotoSetImageFiles))
                    .Append(_projectsLocationProviderService.GetProjectConfigFile(project.Location))
                    .Select(file => file.Name)
                    .ToArray();

                // Files are matched by name alone, so any name the image file list produces is
                // kept wherever it would resolve.
                var existingFileNames = _projectsLocationProviderService
                    .GetProjectDataDirectory(project.Location)
                    .EnumerateFiles()
                    .Select(file => file.Name);
                // Except also removes duplicate names, so each unrelated file is deleted once.
                foreach (var file in existingFileNames   
                    .Except(filesLeftPostCleaning))
                {
                    // Each deletion has its own try block, so one file that cannot be removed does
                    // not stop the rest.
                    try
                    {
                        Log.Information("File {FileName} should not present in project directory, removing", file);
                        _projectsLocationProviderService.GetProjectFile(project.Location, file).Delete();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while removing file {FileName}, skipping", file);
                    }
                }

                Log.Information("Finished cleaning unrelated files for project {Project}", project.Location);
            }
        }

        /// <summary>
        /// If a deletion throws, the exception reaches the caller and later files of the same image
        /// stay on disk, although the image is already out of the photo set.
        /// </summary>
        private async Task RemoveSingleImageInternalAsync(PhotoSetImage image)
        {
            // Removing from UI
            await _dispatcherService.InvokeAsync(() => image.PhotoSet.RemoveImage(image)).ConfigureAwait(false);

            // Removing from disk
            await Task.Run(() =>
            {
                foreach (var file in GetPhotoSetImageFiles(image))
                {
                    file.Delete();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Ids follow the current list order: after removing the middle of three images with ids 0,
        /// 1 and 2, the remaining two become 0 and 1.
        /// </summary>
        private void NormalizeImageOrder(PhotoSet photoSet)
        {
            foreach (var row in photoSet.Rows)
            {
                for (int i = 0; i < row.Images.Count; i++)
                {
                    row.Images[i].OrderingId = i;
                }
            }
        }

        /// <summary>
        /// Adding goes through the dispatcher like removal; isReshoot is passed to AddImage
        /// unchanged.
        /// </summary>
        private async Task AddImageToPhotoSetAsync(PhotoSet photoSet, PhotoSetImage photoSetImage, int rowIndex, bool isReshoot)
        {
            await _dispatcherService.InvokeAsync(() => photoSet.AddImage(photoSetImage, rowIndex, isReshoot)).ConfigureAwait(false);
        }

        /// <summary>
        /// Both sizes are made from the full-resolution matrix. When there is no rotation and no
        /// flip, no current preview is written here and GetCurrentPreviewImage uses the original
        /// preview.
        /// </summary>
        private void InitializeOriginalPreview(PhotoSetImage image, Mat originalImage)
        {
            var maxPreviewSize = _settingsProvider.Configuration.Preview.PreviewMaxSize;
            var maxThumbnailSize = _settingsProvider.Configuration.Preview.ThumbnailMaxSize;
            using var preview = ImageHelper.GetResizedImageFitMaxSize(
                originalImage,
                maxPreviewSize, maxPreviewSize, 
                InterpolationFlags.Area);
            using var thumbnail = ImageHelper.GetResizedImageFitMaxSize(
                originalImage,
                maxThumbnailSize, maxThumbnailSize, 
                InterpolationFlags.Area);

            var imageFiles = GetPhotoSetImageFilesStructured(image);
            preview.SaveImage(imageFiles.OriginalPreview.FullName);
            thumbnail.SaveImage(imageFiles.OriginalThumbnail.FullName);

            // The resolution recorded is that of the unrotated original.
            image.ResolutionX = originalImage.Width;
            image.ResolutionY = originalImage.Height;

            // Rotated or flipped images get their current preview and thumbnail straight away,
            // which also applies any project filters.
            if (image.Rotation != PhotoSetImageRotation.Rotate0 || image.IsFlippedVertically)
            {
                RegeneratePreviewsForImage(image);
            }
        }

        /// <summary>
        /// Yields lazily four preview and thumbnail files plus the original and raw files only when
        /// the image has them, at most six in all.
        /// </summary>
        private IEnumerable<IFileInfo> GetPhotoSetImageFiles(PhotoSetImage image)
        {
            IFileInfo GetFile(string name)
            {
                return _projectsLocationProviderService.GetProjectFile(image.PhotoSet.Project.Location, name);
            }

            if (image.HasOriginalImage)
            {
                yield return GetFile(image.OriginalFileName);
            }

            if (image.HasRawImage)
            {
                yield return GetFile(image.RawFileName);
            }

            yield return GetFile(image.OriginalPreviewFileName);
            yield return GetFile(image.OriginalThumbnailFileName);
            yield return GetFile(image.CurrentPreviewFileName);
            yield return GetFile(image.CurrentThumbnailFileName);
        }

        /// <summary>
        /// Gives the same files as GetPhotoSetImageFiles but by role, with Original and Raw left
        /// null when absent; the two lists must stay in step.
        /// </summary>
        private ImageFiles GetPhotoSetImageFilesStructured(PhotoSetImage image)
        {
            IFileInfo GetFile(string name)
            {
                return _projectsLocationProviderService.GetProjectFile(image.PhotoSet.Project.Location, name);
            }

            return new ImageFiles(
                image.HasOriginalImage ? GetFile(image.OriginalFileName) : null, 
                image.HasRawImage ? GetFile(image.RawFileName) : null,
                GetFile(image.OriginalPreviewFileName),
                GetFile(image.OriginalThumbnailFileName),
                GetFile(image.CurrentPreviewFileName),
                GetFile(image.CurrentThumbnailFileName));
        }

        /// <summary>
        /// Builds names from the id and each format's extension, but returns a file only for a
        /// non-null format, so "ab12cd34.ef5" with "jpg" gives "ab12cd34.ef5.jpg" and a missing raw
        /// format gives null.
        /// </summary>
        private (IFileInfo OriginalFile, IFileInfo RawFile) GeneratePhotoSetImageFilesInfo(string projectLocation, string imageId, IImageFormat? originalImageFormat, IImageFormat? rawImageFormat)
        {
            IFileInfo GetFile(string name)
            {
                return _projectsLocationProviderService.GetProjectFile(projectLocation, name);
            }

            var originalFileName = imageId + "." + originalImageFormat?.Extension;
            var rawFileName = imageId + "." + rawImageFormat?.Extension;
            
            var originalFile = originalImageFormat == null ? null : GetFile(originalFileName);
            var rawFile = rawImageFormat == null ? null : GetFile(rawFileName);

            return (originalFile, rawFile);
        }

        /// <summary>
        /// Groups an image's files by role so callers can pick the preview or thumbnail they need.
        /// </summary>
        private struct ImageFiles
        {
            public readonly IFileInfo Original;
            public readonly IFileInfo Raw;
            public readonly IFileInfo OriginalPreview;
            public readonly IFileInfo OriginalThumbnail;
            public readonly IFileInfo CurrentPreview;
            public readonly IFileInfo CurrentThumbnail;

            public ImageFiles(IFileInfo original,
                IFileInfo raw,
                IFileInfo originalPreview,
                IFileInfo originalThumbnail,
                IFileInfo currentPreview,
                IFileInfo currentThumbnail)
            {
                Original = original;
                Raw = raw;
                OriginalPreview = originalPreview;
                OriginalThumbnail = originalThumbnail;
                CurrentPreview = currentPreview;
                CurrentThumbnail = currentThumbnail;
            }
        }
    }
}
