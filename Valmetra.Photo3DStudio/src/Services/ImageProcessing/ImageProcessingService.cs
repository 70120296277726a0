/*
 * Coordinates one image filter at a time. An ActiveFilter moves from editor to applying to
 * finished, and callers await its two TaskCompletionSource tasks to learn when the editor closed
 * and when the filter completed. Cancelling a previous filter raises FilterCloseRequested with
 * false, cancels the first running preview-regeneration background process, and then waits for
 * that filter to signal completion. SignalEditorFinished must come before SignalFinished, because
 * each one asserts the state that the previous step left.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentAssertions;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Models;
using Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Valmetra.Photo3DStudio.Services.ImageProcessing
{
   internal partial class ImageProcessingService : IImageProcessingService
   {
      public ImageProcessingService(
         IProjectManager projectManager,
         RegeneratePreviewsBackgroundProcess.Factory regeneratePreviewsBackgroundProcessFactory,
         IProjectsSavePointService projectsSavePointService,
         IBackgroundProcessManagerService backgroundProcessManagerService)
      {
         _projectManager = projectManager;
         _regeneratePreviewsBackgroundProcessFactory = regeneratePreviewsBackgroundProcessFactory;
         _projectsSavePointService = projectsSavePointService;
         _backgroundProcessManagerService = backgroundProcessManagerService;
         // Initial count of 1, so at most one caller can hold it at a time.
         _semaphore = new SemaphoreSlim(1);
      }

      private readonly IProjectManager _projectManager;
      private readonly RegeneratePreviewsBackgroundProcess.Factory _regeneratePreviewsBackgroundProcessFactory;
      private readonly IProjectsSavePointService _projectsSavePointService;
      private readonly IBackgroundProcessManagerService _backgroundProcessManagerService;
      private readonly SemaphoreSlim _semaphore;
      /// <summary>
      /// When null, IsFilterEditorOpened is false and SignalFilterEditorFinished throws
      /// NullReferenceException.
      /// </summary>
      private ActiveFilter _activeFilter;

      public event TypedEventHandler<FilterBase> FilterEditingStarted;
      public event TypedEventHandler<IImageProcessingService, bool> FilterCloseRequested;

      public bool IsFilterEditorOpened => 
         _activeFilter?.State == FilterState.InEditor;

      public async Task ApplyFilterToActiveProject<TFilter>()
         where TFilter : FilterBase, new()
      {
         // TFilter needs a public parameterless constructor, and the new instance goes to the
         // overload that takes a filter.
         var filter = new TFilter();
         await ApplyFilterToActiveProject(filter).ConfigureAwait(false);
      }

      public void SignalFilterEditorFinished(bool success)
      {
         _activeFilter.SignalEditorFinished(success);
      }

      public void RequestFilterClosing(bool shouldApply) => 
         FilterCloseRequested?.Invoke(this, shouldApply);

      private async Task AwaitCancelPreviousFilter()
      {
         if (_activeFilter != null)
         {
            // The task is taken before the close event is raised, so the wait stays tied to the
            // filter that is active now even if event handlers replace _activeFilter.
            var previousFilterFinishedTask = _activeFilter.WaitFilterFinished();
            RequestFilterClosing(false);
            var regeneratePreviewsProcess =
               _backgroundProcessManagerService
                  .BackgroundProcesses
                  .OfType<RegeneratePreviewsBackgroundProcess>()
                  .FirstOrDefault();
            if (regeneratePreviewsProcess != null)
            {
               // Only the first matching process is cancelled, and that cancellation is awaited
               // before the wait on the filter begins.
               await regeneratePreviewsProcess.CancelAsync().ConfigureAwait(false);
            }

            await previousFilterFinishedTask.ConfigureAwait(false);
         }
      }

      private class ActiveFilter
      {
         public FilterState State { get; private set; }

         private readonly TaskCompletionSource<bool>
            _editorTaskCompletionSource = new();

         public void SignalEditorFinished(bool success)
         {
            // The FluentAssertions check throws if this is called outside the editor state, and
            // SetResult would throw on a second call, so each filter's editor can finish only
            // once.
            State.Should().Be(FilterState.InEditor);
            State = FilterState.Applying;
            _editorTaskCompletionSource.SetResult(success);
         }

         private readonly TaskCompletionSource<object>
            _filterTaskCompletionSource = new();

         public void SignalFinished()
         {
            // Valid only after SignalEditorFinished has moved the state to Applying; a call made
            // straight from InEditor fails the assertion.
            State.Should().Be(FilterState.Applying);
            State = FilterState.Finished;
            _filterTaskCompletionSource.SetResult(null);
         }

         public Task<bool> WaitForEditorFinished() => _editorTaskCompletionSource.Task;
         public Task WaitFilterFinished() => _filterTaskCompletionSource.Task;
      }

      private enum FilterState
      {
         InEditor,
         Applying,
         Finished
      }
   }
}
