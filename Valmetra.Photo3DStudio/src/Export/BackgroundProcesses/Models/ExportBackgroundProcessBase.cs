/*
 * Holds a photo set and an export profile. The total count is fixed from the set's image count
 * when the process is constructed. OnExecuteAsync applies the image name template, then checks for
 * an existing item, which it either confirms with the user or removes. It then awaits the
 * subclass's ExportAsync. While exporting, the subclass calls ReportFinishImage once per image,
 * possibly from several workers at once, to update the progress and the status text. After an
 * export that was not cancelled, a templated profile advances the stored image number.
 */
using System.Threading;
using System.Threading.Tasks;
using Catel.IoC;
using Catel.Services;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    /// <summary>
    /// Base of the export processes: applies the profile's image name template, handles an already
    /// exported item by the profile's name conflict strategy, then runs the export.
    /// </summary>
    public abstract class ExportBackgroundProcessBase<TProfile> : BackgroundProcessBase
        where TProfile : ExportProfileBase
    {
        /// <summary>
        /// A plain field rather than an auto-property, because Interlocked.Increment needs a
        /// reference to a field.
        /// </summary>
        private int _exportedCount;

        protected ExportBackgroundProcessBase(PhotoSet photoSet, TProfile exportProfile)
        {
            PhotoSet = photoSet;
            ExportProfile = exportProfile;
            // Fixed here, so images added to the set later are not counted in the progress.
            OverallCount = photoSet.ImagesCount;

            var dependencyResolver = this.GetDependencyResolver();
            LanguageService = dependencyResolver.Resolve<ILanguageService>();
            MessageService = dependencyResolver.Resolve<IMessageService>();
            CurrentStatus = LanguageService.GetString("Export");
        }

        public PhotoSet PhotoSet { get; }

        public TProfile ExportProfile { get; }

        protected int ExportedCount
        {
            get => _exportedCount;
            set => _exportedCount = value;
        }

        protected int OverallCount { get; }

        protected ILanguageService LanguageService { get; }

        protected IMessageService MessageService { get; }

        protected abstract Task ExportAsync();

        /// <summary>
        /// Whether the item that this export would write is already there.
        /// </summary>
        protected abstract bool CheckExportedItemAlreadyExists();

        /// <summary>
        /// Removes the already existing item before it is exported again.
        /// </summary>
        protected abstract void CleanupAlreadyExistingItem();

        protected override async Task OnExecuteAsync()
        {
            var dependencyResolver = this.GetDependencyResolver();
            // The template is applied before the existence check, so the check and the
            // confirmation text use the templated name.
            if (ExportProfile.IsUsingImageNameTemplate)
            {
                ExportProfile.ApplyTemplate(dependencyResolver.Resolve<IExportImageNameTemplateModelFactory>().Create(PhotoSet.Project));
            }

            if (CheckExportedItemAlreadyExists())
            {
                // Any other strategy skips the question and removes the existing item straight
                // away.
                if (ExportProfile.NameConflictHandlingStrategy == ExportNameConflictHandlingStrategy.AskConfirmation)
                {
                    var result = await MessageService.ShowAsync(
                        string.Format(LanguageService.GetString("\"{0}\" is already exported. Overwrite it?"), ExportProfile.ImageName),
                        LanguageService.GetString("Export"), MessageButton.YesNo, MessageImage.Question).ConfigureAwait(false);
                    // Any answer other than Yes returns without exporting, so the image number is
                    // not advanced either.
                    if (result != MessageResult.Yes)
                    {
                        return;
                    }
                }

                // Runs only when the item exists, after a Yes answer or under a strategy that does
                // not ask.
                CleanupAlreadyExistingItem();
            }

            // ConfigureAwait(false) lets the rest of the method continue off the calling context.
            await ExportAsync().ConfigureAwait(false);

            // The image number of the name template counts finished exports.
            if (ExportProfile.IsUsingImageNameTemplate && !CancellationToken.IsCancellationRequested)
            {
                // Reached only when the template is used and the export was not cancelled, so
                // declined or cancelled runs leave the number unchanged.
                var configurationProvider = dependencyResolver.Resolve<IApplicationConfigurationProviderService>();
                configurationProvider.Configuration.Application.ImageNumber++;
                configurationProvider.SaveChanges();
            }
        }

        /// <summary>
        /// Counts one exported image; called from parallel workers.
        /// </summary>
        protected void ReportFinishImage()
        {
            // Each worker gets its own new count: with OverallCount 40, two workers finishing
            // together see 1 and 2. The second then sets Progress to 2/40 = 0.05 and adds "2/40"
            // to the status.
            var exportedCount = Interlocked.Increment(ref _exportedCount);
            Progress = (double)exportedCount / OverallCount;
            CurrentStatus = LanguageService.GetString("Exporting images: ") + $"{exportedCount}/{OverallCount}";
        }
    }
}
