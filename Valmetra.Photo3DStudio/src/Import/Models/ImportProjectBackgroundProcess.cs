/*
 * Imports either a single video or a grid of image files into a project's photo set as a
 * cancellable background process. OnExecuteAsync picks the path from the first file's extension
 * and the grid size, then saves all projects. On any failure it closes the project through the
 * dispatcher and rethrows. Both import paths start one task per image or frame, bounded by a
 * semaphore sized from the configured parallelism, and report count and progress through the
 * dispatcher. The nested Factory builds an instance and starts it at once.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using OpenCvSharp;
using Catel;
using Catel.IoC;
using Catel.Services;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.Core.Models;
using Catel.Reflection;

namespace Valmetra.Photo3DStudio.Import.Models;

internal class ImportProjectBackgroundProcess : BackgroundProcessBase
{
    /// <summary>
    /// Grid of input files, with the first index as the row and the second as the column; both are
    /// passed on to the import as position.
    /// </summary>
    private readonly IFileInfo[,] _files;
    private readonly Project _project;
    private readonly ILanguageServiceExtended _languageService;
    private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
    private readonly IProjectManager _projectManager;
    private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
    private readonly IProjectsSavePointService _projectsSavePointService;
    private readonly IDispatcherService _dispatcherService;

    /// <summary>
    /// Lowercase and without the leading dot, matching how OnExecuteAsync normalises the first
    /// file's extension.
    /// </summary>
    public static readonly string[] VideoExtensions = ["webm", "mp4", "avi", "mov", "mkv", "flv", "vob", "xvid", "mpeg"];
    public static readonly string[] ImageExtensions = ["webp", "jpg", "jpeg", "png"];
    public static readonly string[] AllExtensions = [.. VideoExtensions, .. ImageExtensions];

    public ImportProjectBackgroundProcess(IFileInfo[,] files, Project project, ILanguageServiceExtended languageService, IPhotoSetContentManagerService photoSetContentManagerService, IProjectManager projectManager, IApplicationConfigurationProviderService applicationConfigurationProviderService, IProjectsSavePointService projectsSavePointService, IDispatcherService dispatcherService)
    {
        _files = files;
        _project = project;
        _languageService = languageService;
        _photoSetContentManagerService = photoSetContentManagerService;
        _projectManager = projectManager;
        _applicationConfigurationProviderService = applicationConfigurationProviderService;
        _projectsSavePointService = projectsSavePointService;
        _dispatcherService = dispatcherService;
    }

    protected override async Task OnExecuteAsync()
    {
        try 
        {
            var extension = Path.GetExtension(_files[0,0].FullName).ToLowerInvariant().Replace(".", string.Empty);

            // Only a grid of exactly one video file goes to the video path; a single image, or
            // several files of any kind, go through the image path.
            if (_files.Length == 1 && VideoExtensions.Contains(extension))
            {
                await ImportVideo().ConfigureAwait(false);
            }
            else
            {
                await ImportImageFiles().ConfigureAwait(false);
            }

            await _projectsSavePointService.SaveAllProjects().ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The project is closed through the dispatcher before the exception is rethrown, so a
            // failed import leaves no partly filled project open.
            await _dispatcherService.InvokeTaskAsync(async () =>
            {
                return await _projectManager.CloseAsync(_project).ConfigureAwait(false);
            }).ConfigureAwait(false);
            throw;
        }
        
    }
    private async Task ImportImageFiles()
    {
        // The product code is the name of the folder that holds the first file.
        _project.ProductCode = _files[0,0]!.Directory!.Name;
        var photoSet = (PhotoSet)_project.ProjectContent;
        var importedCount = 0;
        
        CurrentStatus = _languageService.GetString("Starting import");
        var maxDegreeOfParallelism = _applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism;
        // Each started import holds one slot until its finally block releases it, so at most
        // maxDegreeOfParallelism imports run at once and the loop waits for a free slot before
        // starting the next one.
        using var concurrencyLimitSemaphore = new SemaphoreSlim(maxDegreeOfParallelism, maxDegreeOfParallelism);

        var tasks = new List<Task>(maxDegreeOfParallelism);

        for (var row = 0 ; row < _files!.GetLength(0) ; row++)
        {
            for (var col = 0 ; col < _files!.GetLength(1); col++)
            {
                await concurrencyLimitSemaphore.WaitAsync().ConfigureAwait(false);
                // Copies are taken because a for-loop variable is shared across iterations, and
                // the task would otherwise read whatever value the loop has since moved on to.
                var rowCopy = row;
                var colCopy = col;

                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        // Cancellation is checked before and after each import; an import that is
                        // already running is left to finish.
                        CancellationToken.ThrowIfCancellationRequested();
                        await _photoSetContentManagerService.ImportImageAsync(_files[rowCopy, colCopy], photoSet, colCopy, rowCopy).ConfigureAwait(false);

                        CancellationToken.ThrowIfCancellationRequested();

                        await _dispatcherService.InvokeAsync(() =>
                        {
                            // The count and status are changed through the dispatcher rather than
                            // on the worker threads; with 12 files and 3 done, Progress is 3/12 =
                            // 0.25.
                            importedCount++;
                            CurrentStatus = _languageService.CurrentCatalog.GetString("Imported {0}/{1} images", importedCount, _files.Length);

                              Progress = importedCount / (double)_files.Length;
                          }).ConfigureAwait(false);
                     }
                    finally
                    {
                        concurrencyLimitSemaphore.Release();
                    }
                }));

            }
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
    }

     private async Task ImportVideo()
    {
        // For a video, the product code is the file name without its extension.
        _project.ProductCode = Path.GetFileNameWithoutExtension(_files[0,0]!.Name);

        var photoSet = (PhotoSet)_project.ProjectContent;
        var importedCount = 0;

        CurrentStatus = _languageService.GetString("Starting import");
        var maxDegreeOfParallelism = _applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism;
        using var concurrencyLimitSemaphore = new SemaphoreSlim(maxDegreeOfParallelism, maxDegreeOfParallelism);
        var tasks = new List<Task>(maxDegreeOfParallelism);

        using var capture = new VideoCapture(_files[0,0]!.FullName ?? throw new ArgumentException("Input file"));
        var frameCount = capture.FrameCount;
        var orderingId = 0;

        // Reads frames until the capture returns an empty frame, which marks the end of the video;
        // the semaphore also bounds how many decoded frames are held at once.
        while (true)
        {
            await concurrencyLimitSemaphore.WaitAsync().ConfigureAwait(false);
            var frameBuffer = new Mat();

            try 
            {
                capture.Read(frameBuffer);
                if (frameBuffer.Empty())
                {
                    frameBuffer.Dispose();
                    break;
                }
            }
            catch(Exception)
            {
                // A failed read disposes the buffer here, because no task has taken ownership of
                // it yet.
                frameBuffer.Dispose();
                throw;
            }
            // The ordering id numbers frames from 0 in read order and is passed as the first
            // position index, with 0 as the second.
            var orderingIdCopy = orderingId;

            tasks.Add(Task.Run(async () =>
            {
                try
                {
                    CancellationToken.ThrowIfCancellationRequested();
                    await _photoSetContentManagerService.ImportImageAsync(frameBuffer, photoSet, orderingIdCopy, 0, _project.ProductCode).ConfigureAwait(false);

                    CancellationToken.ThrowIfCancellationRequested();

                    await _dispatcherService.InvokeAsync(() =>
                    {
                        importedCount++;
                        // The total is the reported frame count, never less than the frames
                        // imported so far, as some containers report it inexactly.
                        var totalFrames = Math.Max(frameCount, importedCount);
                        CurrentStatus = _languageService.CurrentCatalog.GetString("Imported {0}/{1} images", importedCount, totalFrames);

                            // Because importedCount is already at least 1 here, totalFrames is
                            // never zero, even when the capture reports 0 frames.
                            Progress = importedCount / (double)totalFrames;
                        }).ConfigureAwait(false);
                }
                finally
                {
                    // Once started, the task owns the frame and disposes it whether the import
                    // succeeds, fails or is cancelled.
                    frameBuffer.Dispose();
                    concurrencyLimitSemaphore.Release();
                }

            }));

            orderingId++;
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
    }

    /// <summary>
    /// Only updates the status; the running tasks stop at their next CancellationToken check.
    /// </summary>
    protected override void OnCancel()
    {
        CurrentStatus = _languageService.GetString("Cancelling import");
    }

    public class Factory(ITypeFactory typeFactory)
    {
        private readonly ITypeFactory _typeFactory = typeFactory;

        public ImportProjectBackgroundProcess StartNew(IFileInfo[,]files, Project project)
        {
            // The files and project are passed explicitly, and the type factory fills in the
            // remaining constructor services.
            var importProjectBackgroundProcess = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<ImportProjectBackgroundProcess>(files, project);
            importProjectBackgroundProcess.Start();
            return importProjectBackgroundProcess;
        }
    }
}
