/*
 * Exports a photo set's single row of images to a video or animated GIF by running a bundled
 * ffmpeg executable. ExportAsync checks the profile and recreates an export_temp folder in the
 * project data directory. It then renders every image into that folder in parallel as numbered PNG
 * frames, with rotation, flip, project filters and resizing applied. Next it runs ffmpeg once or
 * twice, depending on the format, to read those frames and write the output file. Progress and
 * status update throughout, cancelling kills the running ffmpeg, and Dispose removes the temp
 * folder at the end.
 */
using Catel.IoC;
using Serilog;
using Catel.Services;
using OpenCvSharp;
using System.IO.Abstractions;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Valmetra.Photo3DStudio.Utility.Extensions;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    internal class ExportPhotoSetToVideoBackgroundProcess
        : ExportBackgroundProcessBase<PhotoSetToVideoExportProfile>, IDisposable
    {
        private readonly IFileSystem _fileSystem;
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
        private readonly ILanguageService _languageService;
        private readonly INotificationService _notificationService;

        /// <summary>
        /// Holds the PNG frames and serves as ffmpeg's working directory. It is set in ExportAsync
        /// and deleted by Dispose.
        /// </summary>
        private IDirectoryInfo _tempDirectory;

        /// <summary>
        /// True for the WebM formats, which encode in two ffmpeg passes. It only changes how frame
        /// preparation is scaled into Progress.
        /// </summary>
        private bool _isTwoPassConversion = false;
        /// <summary>
        /// The ffmpeg process currently or last run, kept in a field so OnCancel can kill it and
        /// Dispose can release it.
        /// </summary>
        private Process _ffmpegProcess;

        public ExportPhotoSetToVideoBackgroundProcess(
            PhotoSet photoSet,
            PhotoSetToVideoExportProfile exportProfile,
            IFileSystem fileSystem,
            IProjectsLocationProviderService projectsLocationProviderService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService,
            ILanguageService languageService,
            INotificationService notificationService)
            : base(photoSet, exportProfile)
        {
            _fileSystem = fileSystem;
            _projectsLocationProviderService = projectsLocationProviderService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _languageService = languageService;
            _notificationService = notificationService;
        }

        /// <summary>
        /// If the object is collected without cleanup, this still attempts to delete the temp
        /// folder and dispose the process handle.
        /// </summary>
        ~ExportPhotoSetToVideoBackgroundProcess()
        {
            Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called from ExportAsync's finally block and from the finalizer. Failures are logged
        /// rather than thrown, so a cleanup error never replaces an export exception.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _ffmpegProcess?.Dispose();
                _tempDirectory?.DeleteIfExists(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while deleting temporary video export directory");
            }
        }

        /// <summary>
        /// Once the try block is entered, the finally block deletes the temp folder whether the
        /// export succeeds, fails or is cancelled.
        /// </summary>
        protected override async Task ExportAsync()
        {
            // Check minimal image size
            if (ExportProfile.ResolutionX < 10 || ExportProfile.ResolutionY < 10)
            {
                // Both sides must be at least 10 pixels. A 1920x8 profile stops here with an error
                // message, and nothing is created on disk.
                await MessageService.ShowErrorAsync(
                    LanguageService.GetString("Minimal image resolution is 10x10 pixels"), "");
                return;
            }

            try
            {
                // Check only source images
                if (PhotoSet.Rows.Count > 1)
                {
                    // Only one row of images can become a frame sequence, so multi-row sets fail
                    // here.
                    throw new NotSupportedException("Export to video currently not supported for two dimensional photo sets");
                }
                
                // Check double conversion needed
                if (ExportProfile.Format == ExportVideoFormat.WEBM_VP8 ||
                    ExportProfile.Format == ExportVideoFormat.WEBM_VP9)
                {
                    _isTwoPassConversion = true;
                }
                
                // Initialize source resources
                var outputFileFileInfo = GetOutputFile();
                if (!outputFileFileInfo.Directory.Exists)
                {
                    // The destination folder is created on demand so ffmpeg can write the output
                    // file into it.
                    outputFileFileInfo.Directory.Create();
                }
                
                var projectDataDirectory = _projectsLocationProviderService.GetProjectDataDirectory(PhotoSet.Project.Location).FullName;
                var tempDirectoryPath = Path.Combine(projectDataDirectory, "export_temp");
                var outputFilePath = outputFileFileInfo.FullName;
                
                if (_fileSystem.Directory.Exists(tempDirectoryPath))
                {
                    // Leftover frames from an earlier export are removed first. Otherwise stale
                    // PNGs numbered past the current set could be read as extra frames.
                    _fileSystem.Directory.Delete(tempDirectoryPath, true);
                }
                _tempDirectory = _fileSystem.Directory.CreateDirectory(tempDirectoryPath);
                
                // Prepare images
                Parallel.ForEach(PhotoSet.Rows[0].Images,
                    new ParallelOptions {MaxDegreeOfParallelism = _applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism},
                    ExportSingleTempImage);

                // Call FFMpeg to generate video
                var ffmpegArgsPreamble = $"-framerate {ExportProfile.FramesPerSecond} -i \"{_fileSystem.Path.Combine(_tempDirectory.FullName, "%1d.png")}\"";
                // Frames are read through the %1d.png pattern, so 0.png, 1.png and so on play in
                // numeric order at FramesPerSecond. ffmpeg's image-sequence input stops at the
                // first missing number, so a gap in OrderingId values ends the video there.
                switch (ExportProfile.Format)
                {
                    case ExportVideoFormat.WEBM_VP9:
                        {
                            // LerpRounded gets the CRF bounds 63 and 0 along with Quality; a lower
                            // CRF means higher quality. With -b:v 0, libvpx-vp9 encodes in
                            // constant-quality mode.
                            var crfValue = MathExtensions.LerpRounded(63, 0, ExportProfile.Quality, MidpointRounding.ToEven);
                            
                            ReportFirstPass();
                            // Pass 1 only gathers statistics. The -f webm NUL output discards the
                            // encoded data, and -y lets ffmpeg overwrite without prompting.
                            await RunFFMpeg($"{ffmpegArgsPreamble} -c:v vp9 -y -b:v 0 -crf {crfValue} -pix_fmt yuv420p -pass 1 -f webm NUL");
                            
                            ReportSecondPass();
                            // Pass 2 repeats the codec, CRF and pixel format and reads the pass-1
                            // log from the working directory to write the real file.
                            await RunFFMpeg($"{ffmpegArgsPreamble} -c:v vp9    -b:v 0 -crf {crfValue} -pix_fmt yuv420p -pass 2 \"{outputFilePath}\"");
                            break;
                        }
                    case ExportVideoFormat.WEBM_VP8:
                        {
                            // VP8 gets CRF bounds of 63 and 4, and the 10M -b:v gives that CRF a
                            // bitrate ceiling.
                            var crfValue = MathExtensions.LerpRounded(63, 4, ExportProfile.Quality, MidpointRounding.ToEven);
                            
                            ReportFirstPass();
                            await RunFFMpeg($"{ffmpegArgsPreamble} -c:v vp8 -y -b:v 10M -crf {crfValue} -pix_fmt yuv420p -pass 1 -f webm NUL");
                            
                            ReportSecondPass();
                            await RunFFMpeg($"{ffmpegArgsPreamble} -c:v vp8    -b:v 10M -crf {crfValue} -pix_fmt yuv420p -pass 2 \"{outputFilePath}\"");
                            break;
                        }
                    case ExportVideoFormat.MP4_H264:
                        {
                            // x264 and x265 use a CRF scale of 0 to 51, hence bounds of 51 and 0.
                            // -preset slow trades encoding time for compression, and yuv420p
                            // matches what common players decode.
                            var crfValue = MathExtensions.LerpRounded(51, 0, ExportProfile.Quality, MidpointRounding.ToEven);
                            
                            ReportSinglePass();
                            await RunFFMpeg($"{ffmpegArgsPreamble} -c:v libx264 -crf {crfValue} -preset slow -pix_fmt yuv420p \"{outputFilePath}\"");
                            break;
                        }
                    case ExportVideoFormat.MP4_H265:
                        {
                            var crfValue = MathExtensions.LerpRounded(51, 0, ExportProfile.Quality, MidpointRounding.ToEven);
                            
                            ReportSinglePass();
                            await RunFFMpeg($"{ffmpegArgsPreamble} -c:v libx265 -crf {crfValue} -preset slow -pix_fmt yuv420p \"{outputFilePath}\"");
                            break;
                        }
                    case ExportVideoFormat.GIF_GIF:
                        {
                            ReportSinglePass();
                            // split duplicates the frames; palettegen builds a palette from one
                            // copy and paletteuse applies it to the other. -loop 0 makes the GIF
                            // loop forever, and no quality mapping applies.
                            await RunFFMpeg($"{ffmpegArgsPreamble} -vf \"split[s0][s1];[s0]palettegen[p];[s1][p]paletteuse\" -loop 0 \"{outputFilePath}\"");
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            
                // Report finished only on success
                if (!CancellationToken.IsCancellationRequested)
                {
                    // A cancelled export can reach this point because RunFFMpeg returns quietly
                    // after a kill. This check keeps the completion notice for real successes.
                    await _notificationService.ShowExportCompleted(outputFilePath);
                }
            }
            finally
            {
                Dispose();
            }
        }

        protected override bool CheckExportedItemAlreadyExists()
        {
            // This override and CleanupAlreadyExistingItem use the same path ExportAsync writes
            // to.
            return GetOutputFile().Exists;
        }

        protected override void CleanupAlreadyExistingItem()
        {
            GetOutputFile().DeleteIfExists();
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            
            _ffmpegProcess?.Kill();
        }

        private IFileInfo GetOutputFile()
        {
            // The extension is the lowercased enum name up to the first underscore: WEBM_VP9 gives
            // webm, MP4_H265 gives mp4 and GIF_GIF gives gif.
            var outputFileExtension = ExportProfile.Format.ToString().ToLower().Split(new[] {'_'})[0].ToLowerInvariant();
            var fullPath = _fileSystem.Path.Combine(ExportProfile.RootDirectoryPath, $"{ExportProfile.ImageName}.{outputFileExtension}");
            return _fileSystem.FileInfo.FromFileName(fullPath);
        }

        private void ExportSingleTempImage(PhotoSetImage image)
        {
            // Parallel.ForEach keeps calling this after cancellation, so each remaining image
            // returns at once without loading anything.
            if (CancellationToken.IsCancellationRequested) return;
            
            // Uses the original file when the image has one, otherwise the raw file.
            var sourcePath = _projectsLocationProviderService.GetProjectFile(
                PhotoSet.Project.Location,
                image.HasOriginalImage ? image.OriginalFileName : image.RawFileName).FullName;
            var originalMat = new Mat(sourcePath, ImreadModes.Color);
            // Both Mats hold native memory, so they are disposed in finally blocks even if a
            // filter or the save throws.
            try
            {
                // Rotation and flip happen before filters and resizing. Filters therefore see the
                // image in its displayed orientation, and the resize works on the rotated
                // dimensions.
                originalMat.RotateFlip(image.Rotation, image.IsFlippedVertically);
                
                // Process image filters
                foreach (var filter in PhotoSet.Project.ImageFilters)
                {
                    filter.ApplyInPlace(originalMat);
                }
                
                // Resize to output
                var resized = originalMat.GetResizedImageKeepAspectRatio(ExportProfile.ResolutionX, ExportProfile.ResolutionY);
                try
                {
                    // The file name is the image's OrderingId, which fixes its place in the video
                    // no matter which order the parallel tasks finish in.
                    var filePath = _fileSystem.Path.Combine(_tempDirectory.ToString(), $"{image.OrderingId}.png");
                    resized.SaveImage(filePath, (int[])null);

                    // Check can export
                    if (!CancellationToken.IsCancellationRequested)
                    {
                        ReportFinishTempImage();
                    }
                }
                finally
                {
                    resized?.Dispose();
                }
            }
            finally
            {
                originalMat?.Dispose();
            }
        }

        /// <summary>
        /// Runs ffmpeg from the Resources folder under the application's base directory and waits for it to
        /// exit; with the temp folder as working directory, the two-pass log file is written there.
        /// </summary>
        private async Task RunFFMpeg(string ffmpegArgs)
        {
            // Check can export
            if (CancellationToken.IsCancellationRequested) return;
            
            // ffmpeg.exe is expected in a Resources folder next to the application.
            var ffmpegPath = _fileSystem.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "ffmpeg.exe");
            var tcs = new TaskCompletionSource<object>();
            
            // Each call replaces the field, so OnCancel kills whichever pass is running.
            _ffmpegProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = ffmpegPath,
                    Arguments = ffmpegArgs,
                    WorkingDirectory = _tempDirectory.FullName,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true
            };
            // EnableRaisingEvents is what makes Exited fire. The handler completes the task
            // awaited below, so process exit becomes an awaitable step.
            _ffmpegProcess.Exited += (sender, args) =>
            {
                tcs.SetResult(null);
            };
            
            Log.Information("Starting process {FFmpeg} {Args}", ffmpegPath, ffmpegArgs);
            _ffmpegProcess.Start();
            
            await tcs.Task;

            // Check ffmpeg errors on success
            if (_ffmpegProcess.ExitCode != 0)
            {
                // A non-zero exit after OnCancel killed the process is ignored. Any other non-zero
                // exit fails the export.
                if (!CancellationToken.IsCancellationRequested)
                {
                    throw new InvalidOperationException($"FFMpeg exited with non-zero code");
                }
            }
        }

        // Reporting ----------------------------------------------------------
        private void ReportFinishTempImage()
        {
            // Frame preparation fills the first third of the bar for two-pass formats and the
            // first half for single-pass ones. For example, 50 of 100 frames shows 0.165 for WebM
            // and 0.25 for MP4.
            ExportedCount++;
            Progress = _isTwoPassConversion
                ? (double) ExportedCount / OverallCount * 0.33  // 0.33 steps for three passes
                : (double) ExportedCount / OverallCount * 0.5;  // 0.5 steps for two passes
            CurrentStatus = _languageService.GetString("Preparing frames: ") + $"{ExportedCount}/{OverallCount}";
        }

        private void ReportFirstPass()
        {
            // Check can export
            if (CancellationToken.IsCancellationRequested) return;
            
            CurrentStatus = _languageService.GetString("Encoding video (pass 1/2)");
            // Fixed step: frame preparation ends near 0.33, pass 1 starts there, and pass 2 starts
            // at 0.66.
            Progress = 0.33;
        }

        private void ReportSecondPass()
        {
            // Check can export
            if (CancellationToken.IsCancellationRequested) return;
            
            CurrentStatus = _languageService.GetString("Encoding video (pass 2/2)");
            Progress = 0.66;
        }

        private void ReportSinglePass()
        {
            // Check can export
            if (CancellationToken.IsCancellationRequested) return;
            
            CurrentStatus = _languageService.GetString("Encoding video");
            // Single-pass encoding starts at the halfway mark where frame preparation ends.
            Progress = 0.5;
        }
    }
}
