using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.Services;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.ImageProcessing.Models;

/// <summary>
/// Makes the current preview and thumbnail of every image of a photo set again, from its original
/// preview through the project's filter list. Cancelling stops it between images.
/// </summary>
public class RegeneratePreviewsBackgroundProcess : BackgroundProcessBase
{
    private readonly PhotoSet _photoSet;
    private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
    private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
    private readonly ILanguageService _languageService;

    public RegeneratePreviewsBackgroundProcess(PhotoSet photoSet, IPhotoSetContentManagerService photoSetContentManagerService,
        IApplicationConfigurationProviderService applicationConfigurationProviderService, ILanguageService languageService)
    {
        _photoSet = photoSet;
        _photoSetContentManagerService = photoSetContentManagerService;
        _applicationConfigurationProviderService = applicationConfigurationProviderService;
        _languageService = languageService;
    }

    protected override async Task OnExecuteAsync()
    {
        var images = _photoSet.Images.ToArray();
        var regeneratedCount = 0;
        CurrentStatus = _languageService.GetString("Applying filters");

        var options = new ParallelOptions
        {
            MaxDegreeOfParallelism = _applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism
        };
        await Parallel.ForEachAsync(images, options, (image, _) =>
        {
            if (!CancellationToken.IsCancellationRequested)
            {
                _photoSetContentManagerService.RegeneratePreviewsForImage(image);
                Progress = Interlocked.Increment(ref regeneratedCount) / (double)images.Length;
            }

            return ValueTask.CompletedTask;
        }).ConfigureAwait(false);
    }

    public class Factory(ITypeFactory typeFactory)
    {
        private readonly ITypeFactory _typeFactory = typeFactory;

        /// <summary>
        /// Creates the process for the photo set, lets the type factory fill in the services, and
        /// starts it at once.
        /// </summary>
        public RegeneratePreviewsBackgroundProcess StartNew(PhotoSet photoSet)
        {
            var process = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<RegeneratePreviewsBackgroundProcess>(photoSet);
            process.Start();
            return process;
        }
    }
}
