/*
 * Sends every frame of a photo set to a remote service in three phases. It first initiates an
 * upload with the processed size and the grid dimensions, then uploads the frames concurrently,
 * then finishes using the returned photo set id. Requests carry the active license token as a
 * bearer header. Each frame is read from the project folder, oriented and filtered, then encoded
 * in memory at full quality in the profile's format. Nothing is written locally, so the existence
 * check and the cleanup have nothing to act on.
 */
namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Catel.Services;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Extensions;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Export.Profiles.Models;
    using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
    using Valmetra.Photo3DStudio.Services.Interfaces;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
    using Valmetra.Photo3DStudio.Utility;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Valmetra.Photo3DStudio.Common.Extensions;
    using OpenCvSharp;

    internal class ExportPhotoSetToCloudBackgroundProcess : ExportBackgroundProcessBase<PhotoSetToCloudExportProfile>
    {
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
        private readonly INotificationService _notificationService;
        private readonly IMessageService _messageService;
        private readonly ISoftwareActivationService _softwareActivationService;

        public ExportPhotoSetToCloudBackgroundProcess(
            PhotoSet photoSet, 
            PhotoSetToCloudExportProfile exportProfile,
            IProjectsLocationProviderService projectsLocationProviderService,
            IProcessService processService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService,
            INotificationService notificationService,
            IMessageService messageService,
            ISoftwareActivationService softwareActivationService) : base(photoSet, exportProfile)
        {
            _projectsLocationProviderService = projectsLocationProviderService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _notificationService = notificationService;
            _messageService = messageService;
            _softwareActivationService = softwareActivationService;
        }

        protected override async Task ExportAsync()
        {
            var client = new HttpClient();
            // Setting the header on the HttpClient defaults means every SDK call made through it
            // is authenticated.
            var token = _softwareActivationService.ActiveLicense.TokenString;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var clientSdk = new ValmetraClient("https://api.vendor.example", client);
            // The processed size is only reported to the service here, and the frames themselves
            // are not resized.
            var resultSize = PhotoSet.GetProcessedImageSize();
            var response = await clientSdk.InitiateUploadAsync(new InitiateUploadRequest
            {
                ProductCode = ExportProfile.ImageName,
                Width = resultSize.Width,
                Height = resultSize.Height,
                HorizontalFramesCount = PhotoSet.ColsCount,
                VerticalFramesCount = PhotoSet.Rows.Count
            });

            // Both limit results show a warning and return before any frame is sent. An unknown
            // result throws.
            switch (response.Result)
            {
                case InitiateUploadResult.PhotoSetsCountLimitReached:
                    await this._messageService.ShowWarningAsync(
                            LanguageService.GetString("3D photos count limit reached, please check your profile page."));
                    return;
                case InitiateUploadResult.OriginalImagesSizeLimitReached:
                    await this._messageService.ShowWarningAsync(
                            LanguageService.GetString("3D photos size limit reached, please check your profile page."));
                    return;
                case InitiateUploadResult.Success:
                    // ok
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The counter is reset so that progress for this run starts from zero.
            ExportedCount = 0;
            // GetImages is enumerated by ForEachAsync, with the configured MaxDegreeOfParallelism
            // passed as its concurrency setting.
            await GetImages().ForEachAsync(this._applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism, async tuple =>
            {
                // Cancellation is checked before encoding and again before the upload, so a
                // cancelled frame skips both the image work and the network call.
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                }

                var (image, row, col) = tuple;
                var imageBytes = ExportSingleImage(image);
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // Row and Column come from GetImages and place the frame in the service-side grid.
                await clientSdk.UploadFrameAsync(new UploadFrameRequest
                {
                    PhotoSetId = response.SuccessPhotoSetId,
                    ImageBytes = imageBytes,
                    Row = row,
                    Column = col
                });
                ReportUploaded();
            });

            // A cancelled run never sends FinishUploadAsync or the completion notice.
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }

            await clientSdk.FinishUploadAsync(new UploadFinishRequest()
            {
                PhotoSetId = response.SuccessPhotoSetId
            });
            await _notificationService.ShowExportToCloudCompleted(response.SuccessPhotoSetId);
        }
        /// <summary>
        /// Yields lazily in row-major order, with col counted within its own row. Rows of 3 and 2
        /// images give (0,0), (0,1), (0,2), (1,0), (1,1).
        /// </summary>
        private IEnumerable<(PhotoSetImage image, int row, int col)> GetImages()
        {
            for (int row = 0; row < PhotoSet.Rows.Count; row++)
            {
                var photoSetRow = PhotoSet.Rows[row];
                for (int col = 0; col < photoSetRow.Images.Count; col++)
                {
                    yield return (photoSetRow.Images[col], row, col);
                }
            }
        }

        /// <summary>
        /// Uploads leave no local file behind, so there is never an existing item to replace.
        /// </summary>
        protected override bool CheckExportedItemAlreadyExists()
        {
            return false;
        }

        /// <summary>
        /// Left empty for the same reason: there is no local output to delete.
        /// </summary>
        protected override void CleanupAlreadyExistingItem()
        {
            
        }

        private byte[] ExportSingleImage(PhotoSetImage image)
        {
            // Always reads OriginalFileName and, unlike the atlas export, has no fallback to the
            // raw file.
            var imageFile = _projectsLocationProviderService.GetProjectFile(PhotoSet.Project.Location, image.OriginalFileName);
            var filters = image.PhotoSet.Project.ImageFilters;
            byte[] result;
            // The using block frees the native matrix once encoding has copied the pixels into the
            // managed byte array.
            using (var imageMat = new Mat(imageFile.FullName, ImreadModes.Color))
            {
                ImageHelper.RotateFlip(imageMat, image.Rotation, image.IsFlippedVertically);
                foreach (var imageFilter in filters)
                {
                    imageFilter.ApplyInPlace(imageMat);
                }

                // Quality is fixed at 100 regardless of the profile, so the service receives
                // full-quality frames. PNG is lossless at the maximum compression level.
                switch (ExportProfile.ImageFormat)
                {
                    case ImageExportFormat.WebP:
                        result = imageMat.ToBytes(".webp", new ImageEncodingParam(ImwriteFlags.WebPQuality, 100));
                        break;
                    case ImageExportFormat.Png:
                        result = imageMat.ToBytes(".png", new ImageEncodingParam(ImwriteFlags.PngCompression, 9));
                        break;
                    case ImageExportFormat.Jpg:
                        result = imageMat.ToBytes(".jpg",
                        new ImageEncodingParam(ImwriteFlags.JpegQuality, 100),
                        new ImageEncodingParam(ImwriteFlags.JpegOptimize, 1));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return result;
        }

        private void ReportUploaded()
        {
            ExportedCount += 1;
            // Progress is a fraction of OverallCount: 5 of 20 frames gives 0.25 and the status
            // "Uploading images: 5/20".
            Progress = ExportedCount / (double) OverallCount;
            CurrentStatus = $@"{LanguageService.GetString("Uploading images: ")}{ExportedCount}/{OverallCount}";
        }
    }
}
