using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

namespace Valmetra.Photo3DStudio.Services.ImageProcessing
{
   /// <summary>
   /// The filter list of the active project: a filter is edited, then applied (its project-wide
   /// action, then the previews made again from the originals through the whole list), and saved
   /// with the project; undo takes filters off the end of the list.
   /// </summary>
   internal partial class ImageProcessingService
   {
      /// <summary>
      /// A filter with settings waits for its editor (FilterEditingStarted) to finish. It is added
      /// only when the editor finished with success and its settings are valid. The awaits up to
      /// the event stay on the caller's context, because the editor is made for the UI.
      /// </summary>
      public async Task ApplyFilterToActiveProject(FilterBase filter)
      {
         await AwaitCancelPreviousFilter();
         await _semaphore.WaitAsync();
         try
         {
            if (_projectManager.ActiveProject is not Project project)
            {
               return;
            }

            var activeFilter = new ActiveFilter();
            _activeFilter = activeFilter;
            try
            {
               bool success = true;
               if (filter.HasSettings)
               {
                  FilterEditingStarted?.Invoke(filter);
                  success = await activeFilter.WaitForEditorFinished().ConfigureAwait(false);
               }
               else
               {
                  activeFilter.SignalEditorFinished(true);
               }

               if (success && filter.ValidateSettings())
               {
                  project.ImageFilters.Add(filter);
                  await filter.ProjectWideActionAsync(project).ConfigureAwait(false);
                  await FinishFiltersChangeAsync(project, filter.AffectsImages).ConfigureAwait(false);
               }
            }
            finally
            {
               activeFilter.SignalFinished();
            }
         }
         finally
         {
            _semaphore.Release();
         }
      }

      /// <summary>
      /// Undoes the last filter of the active project and takes it off the list.
      /// </summary>
      public async Task PopFilterFromActiveProject()
      {
         await AwaitCancelPreviousFilter();
         await _semaphore.WaitAsync();
         try
         {
            if (_projectManager.ActiveProject is not Project project || project.ImageFilters.Count == 0)
            {
               return;
            }

            var filter = project.ImageFilters.Last();
            project.ImageFilters.RemoveAt(project.ImageFilters.Count - 1);
            await filter.UndoAsync(project).ConfigureAwait(false);
            await FinishFiltersChangeAsync(project, filter.AffectsImages).ConfigureAwait(false);
         }
         finally
         {
            _semaphore.Release();
         }
      }

      /// <summary>
      /// Undoes every filter of the active project, last first, and empties the list.
      /// </summary>
      public async Task ClearFiltersListFromActiveProject()
      {
         await AwaitCancelPreviousFilter();
         await _semaphore.WaitAsync();
         try
         {
            if (_projectManager.ActiveProject is not Project project || project.ImageFilters.Count == 0)
            {
               return;
            }

            var filters = project.ImageFilters.Reverse().ToArray();
            project.ImageFilters.Clear();
            foreach (var filter in filters)
            {
               await filter.UndoAsync(project).ConfigureAwait(false);
            }

            await FinishFiltersChangeAsync(project, filters.Any(f => f.AffectsImages)).ConfigureAwait(false);
         }
         finally
         {
            _semaphore.Release();
         }
      }

      private async Task FinishFiltersChangeAsync(Project project, bool regeneratePreviews)
      {
         if (regeneratePreviews)
         {
            var process = _regeneratePreviewsBackgroundProcessFactory.StartNew((PhotoSet)project.ProjectContent);
            await process.Task.ConfigureAwait(false);
         }

         project.MarkAsDirty();
         await _projectsSavePointService.SaveAllProjects().ConfigureAwait(false);
      }
   }
}
