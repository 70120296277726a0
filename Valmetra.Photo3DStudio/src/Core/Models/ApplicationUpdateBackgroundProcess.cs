/*
 * Runs an application update in the background, then shows a dialog with the result. The nested
 * Factory builds the process through the type factory, supplies the releases to apply, and starts
 * it. While the update runs, the update service reports progress, which is rescaled into the
 * inherited Progress property. When the update completes, release notes built from the same
 * releases and the release entry returned by the update are passed to the finished dialog's view
 * model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Catel.IoC;
using Catel.Services;

using Valmetra.Photo3DStudio.Activation.Common;
using Valmetra.Photo3DStudio.Core.ViewModels;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;

using Squirrel;

namespace Valmetra.Photo3DStudio.Core.Models
{
    internal class ApplicationUpdateBackgroundProcess : BackgroundProcessBase
    {
        private readonly IReadOnlyCollection<ReleaseInfo> _releasesToApply;
        private readonly IApplicationUpdateService _applicationUpdateService;
        private readonly ILanguageServiceExtended _languageService;
        private readonly IUIVisualizerService _uiVisualizerService;
        private readonly ITypeFactory _typeFactory;

        public ApplicationUpdateBackgroundProcess(IReadOnlyCollection<ReleaseInfo> releasesToApply,
            IApplicationUpdateService applicationUpdateService, ILanguageServiceExtended languageService,
            IUIVisualizerService uiVisualizerService, ITypeFactory typeFactory)
        {
            _releasesToApply = releasesToApply;
            _applicationUpdateService = applicationUpdateService;
            _languageService = languageService;
            _uiVisualizerService = uiVisualizerService;
            _typeFactory = typeFactory;
        }

        protected override async Task OnExecuteAsync()
        {
            CurrentStatus = _languageService.GetString("Updating application");
            // The callback divides by 100, so a reported 50 sets Progress to 0.5. The returned
            // entry may be null and is passed to the dialog as is.
            ReleaseEntry? releaseEntry = await _applicationUpdateService.UpdateApp(progress => Progress = progress / 100d).ConfigureAwait(false);

            // Both arguments go to the type factory, which resolves any other view model
            // constructor parameters from the container.
            UpdateAppFinishedDialogViewModel viewModel = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<UpdateAppFinishedDialogViewModel>(new ReleaseNotesModel(_releasesToApply), releaseEntry);
            await _uiVisualizerService.ShowDialogAsync(viewModel).ConfigureAwait(false);
        }

        public class Factory
        {
            private readonly ITypeFactory _typeFactory;

            public Factory(ITypeFactory typeFactory)
            {
                _typeFactory = typeFactory;
            }
            public ApplicationUpdateBackgroundProcess StartNew(IReadOnlyCollection<ReleaseInfo> releasesToApply)
            {
                // Only releasesToApply is given explicitly; the type factory fills the four
                // service parameters from the container.
                ApplicationUpdateBackgroundProcess backgroundProcess = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<ApplicationUpdateBackgroundProcess>(releasesToApply);
                // Start launches OnExecuteAsync and registers the process with the background
                // process manager before the instance is returned.
                backgroundProcess.Start();
                return backgroundProcess;
            }
        }
    }
}
