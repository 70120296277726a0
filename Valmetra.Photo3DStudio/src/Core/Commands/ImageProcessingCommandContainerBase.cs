/*
 * Command containers that let the UI change the active project's image filter stack. Each one
 * enables itself only while the active project holds a photo set with images, and when run it asks
 * the image processing service to push, pop or clear filters. The shared base resolves the image
 * processing service and project manager from the service locator. A derived constructor sets
 * ShouldProjectHavePendingFilters to also require at least one applied filter. The generic base
 * applies a filter of its type argument and then invalidates commands so every CanExecute is
 * checked again; the set-first-image container instead builds its filter from a chosen image's id.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System;
    using System.Threading.Tasks;
    using Services.ImageProcessing.Interfaces;
    using Catel.IoC;
    using Catel.MVVM;
    using ProjectManagement.Models;
    using ProjectManagement.ViewModels;
    using ImageProcessing.Filters.Models;
    using Orc.ProjectManagement;

    /// <summary>
    /// Shared base for containers that act on the active project's filters; it supplies the
    /// services and the enablement rule, and derived classes supply only ExecuteAsync.
    /// </summary>
    public abstract class ImageProcessingCommandContainerBase : CommandContainerBase
    {
        /// <summary>
        /// Both services are resolved once, here, so they must be registered in the container
        /// before any command container is built.
        /// </summary>
        protected ImageProcessingCommandContainerBase(string commandName, ICommandManager commandManager) : base(commandName, commandManager)
        {
            ImageProcessingService = this.Resolve<IImageProcessingService>();
            ProjectManager = this.Resolve<IProjectManager>();
        }

        protected IImageProcessingService ImageProcessingService { get; }
        protected IProjectManager ProjectManager { get; }
        /// <summary>
        /// Read by CanExecute; derived constructors set it before the container is ever queried.
        /// </summary>
        protected bool ShouldProjectHavePendingFilters { get; set; } = false;

        /// <summary>
        /// A null project, a non-Project, non-PhotoSet content or an empty set each give false,
        /// because a lifted comparison such as null &gt; 0 is false. Example: 5 images, flag true,
        /// 0 filters gives 5 &gt; 0 and false, so false.
        /// </summary>
        protected override bool CanExecute(object parameter)
        {
            var activeProject = ProjectManager?.ActiveProject as Project;
            var photoSet = activeProject?.ProjectContent as PhotoSet;
            // When the flag is false the || short-circuits and ImageFilters is never read.
            var filtersAreCorrect = !this.ShouldProjectHavePendingFilters || activeProject?.ImageFilters.Count > 0;

            return photoSet?.ImagesCount > 0 && filtersAreCorrect;
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System;
    using System.Threading.Tasks;
    using Services.ImageProcessing.Interfaces;
    using Catel.IoC;
    using Catel.MVVM;
    using ImageProcessing.Filters.Models;

    /// <summary>
    /// TFilter must have a parameterless constructor, so the service can create the filter itself
    /// from the type alone and the container passes no settings.
    /// </summary>
    public abstract class ImageProcessingFilterCommandContainerBase<TFilter> : ImageProcessingCommandContainerBase where TFilter: FilterBase, new()
    {
        /// <summary>
        /// Kept so ExecuteAsync can invalidate commands once the filter is applied.
        /// </summary>
        private readonly ICommandManager _commandManager;

        protected ImageProcessingFilterCommandContainerBase(string commandName, ICommandManager commandManager) : base(commandName, commandManager)
        {
            _commandManager = commandManager;
        }

        protected override async Task ExecuteAsync(object parameter)
        {
            await ImageProcessingService.ApplyFilterToActiveProject<TFilter>();
            // Runs after the await, so containers whose CanExecute counts filters (undo, restore)
            // see the new filter.
            _commandManager.InvalidateCommands();
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using ProjectManagement.Models;
    using System.Threading.Tasks;

    /// <summary>
    /// Removes the most recently applied filter; enabled only when the project has at least one
    /// filter and at least one image.
    /// </summary>
    public sealed class ImageProcessingUndoCommandContainer : ImageProcessingCommandContainerBase
    {
        public ImageProcessingUndoCommandContainer(ICommandManager commandManager) : base("ImageProcessing.Undo", commandManager)
        {
            ShouldProjectHavePendingFilters = true;
        }

        protected override async Task ExecuteAsync(object parameter)
        {
            await ImageProcessingService.PopFilterFromActiveProject();
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using System.Threading.Tasks;

    /// <summary>
    /// Drops every applied filter at once; it has the same enablement as undo.
    /// </summary>
    public sealed class ImageProcessingRestoreOriginalsCommandContainer : ImageProcessingCommandContainerBase
    {
        public ImageProcessingRestoreOriginalsCommandContainer(ICommandManager commandManager) : base("ImageProcessing.RestoreOriginals", commandManager)
        {
            ShouldProjectHavePendingFilters = true;
        }

        protected override async Task ExecuteAsync(object parameter)
        {
            await ImageProcessingService.ClearFiltersListFromActiveProject();
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System.Linq;
    using System.Threading.Tasks;
    using Services.ImageProcessing.Interfaces;
    using Catel.IoC;
    using Catel.MVVM;
    using ProjectManagement.Models;
    using ProjectManagement.ViewModels;
    using Orc.ProjectManagement;
    using ImageProcessing.Filters.Models;

    /// <summary>
    /// Derives from the typed CommandContainerBase rather than the shared base, so it resolves its
    /// own services and has its own enablement rule.
    /// </summary>
    public sealed class ImageProcessingSetFirstImageCommandContainer : CommandContainerBase<PhotoSetImage>
    {
        private readonly ICommandManager _commandManager;
        private readonly IImageProcessingService _imageProcessingService;
        private readonly IProjectManager _projectManager;
        private readonly IViewModelManager _viewModelManager;
        private readonly ITypeFactory _typeFactory;

        public ImageProcessingSetFirstImageCommandContainer(ICommandManager commandManager) : base("ImageProcessing.SetFirstImage", commandManager
        )
        {
            _commandManager = commandManager;
            _imageProcessingService = this.Resolve<IImageProcessingService>();
            _projectManager = this.Resolve<IProjectManager>();
            _viewModelManager = this.Resolve<IViewModelManager>();
            _typeFactory = this.GetTypeFactory();
        }

        /// <summary>
        /// Requires at least two images, not one, and does not look at pending filters.
        /// </summary>
        protected override bool CanExecute(PhotoSetImage parameter)
        {
            var activeProject = _projectManager?.ActiveProject as Project;
            var photoSet = activeProject?.ProjectContent as PhotoSet;

            return photoSet?.ImagesCount > 1;
        }

        protected override async Task ExecuteAsync(PhotoSetImage parameter)
        {
            // With no image passed in, the photo set view model's current selection is used.
            // Single() throws unless exactly one view model is registered for the photo set, and
            // Cast throws if it is not a PhotoSetViewModel.
            if (parameter is null)
            {
                var activeProject = (Project)_projectManager.ActiveProject;
                var photoSetViewModel = _viewModelManager.GetViewModelsOfModel(activeProject.ProjectContent).Cast<PhotoSetViewModel>().Single();

                parameter = photoSetViewModel.SelectedImage;
            }

            // The image id is handed to the filter's constructor, and the type factory fills any
            // other constructor dependencies. A null selection makes this Id read throw.
            var filter = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<SetFirstImageFilter>(parameter.Id);

            // Uses the instance overload because this filter carries the image id, which the
            // generic overload cannot supply.
            await _imageProcessingService.ApplyFilterToActiveProject(filter);
            _commandManager.InvalidateCommands();
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using ImageProcessing.Filters.Models;

    /// <summary>
    /// The concrete filter containers only bind a command name to a filter type; execution and
    /// enablement come entirely from the two bases.
    /// </summary>
    public sealed class ImageProcessingReverseOrderCommandContainer : ImageProcessingFilterCommandContainerBase<ReverseOrderFilter>
    {
        public ImageProcessingReverseOrderCommandContainer(ICommandManager commandManager) : base("ImageProcessing.ReverseOrder", commandManager)
        {
            
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using ImageProcessing.Filters.Models;
    using Catel.MVVM;

    public sealed class ImageProcessingBrightnessContrastCommandContainer : ImageProcessingFilterCommandContainerBase<BrightnessContrastFilter>
    {
        public ImageProcessingBrightnessContrastCommandContainer(ICommandManager commandManager) : base("ImageProcessing.BrightnessContrast", commandManager)
        {
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using ImageProcessing.Filters.Models;

    public sealed class ImageProcessingColorLevelsCommandContainer : ImageProcessingFilterCommandContainerBase<ColorLevelsFilter>
    {
        public ImageProcessingColorLevelsCommandContainer(ICommandManager commandManager) : base("ImageProcessing.ColorLevels", commandManager)
        {
            
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using ImageProcessing.Filters.Models;

    public sealed class ImageProcessingCropCommandContainer : ImageProcessingFilterCommandContainerBase<CropFilter>
    {
        public ImageProcessingCropCommandContainer(ICommandManager commandManager) : base("ImageProcessing.Crop", commandManager)
        {
            
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using ImageProcessing.Filters.Models;

    public sealed class ImageProcessingSharpeningCommandContainer : ImageProcessingFilterCommandContainerBase<SharpeningFilter>
    {
        public ImageProcessingSharpeningCommandContainer(ICommandManager commandManager) : base("ImageProcessing.Sharpening", commandManager)
        {
            
        }
    }
}

namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using ImageProcessing.Filters.Models;

    public sealed class ImageProcessingWatermarkCommandContainer : ImageProcessingFilterCommandContainerBase<WatermarkFilter>
    {
        public ImageProcessingWatermarkCommandContainer(ICommandManager commandManager) : base("ImageProcessing.Watermark", commandManager)
        {
        }
    }
}
