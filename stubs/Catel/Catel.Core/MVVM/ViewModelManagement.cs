// Stands in for Catel (IViewModelFactory/ViewModelFactory, IViewModelManager, Catel.MVVM.Views.IViewManager): making
// view models for data contexts and keeping track of the live view models and views.
namespace Catel.MVVM
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Catel.IoC;

    public interface IViewModelFactory
    {
        IViewModel CreateViewModel(Type viewModelType, object dataContext, object tag = null);
    }

    public class ViewModelFactory : IViewModelFactory
    {
        private readonly ITypeFactory _typeFactory;

        public ViewModelFactory(ITypeFactory typeFactory, IServiceLocator serviceLocator)
        {
            _typeFactory = typeFactory;
        }

        /// <summary>
        /// Injects the data context into the constructor when one takes it; otherwise resolves all its parameters.
        /// </summary>
        public virtual IViewModel CreateViewModel(Type viewModelType, object dataContext, object tag = null)
        {
            if (dataContext is IViewModel viewModel && viewModelType.IsInstanceOfType(viewModel))
            {
                return viewModel;
            }

            if (dataContext != null)
            {
                try
                {
                    return (IViewModel)_typeFactory.CreateInstanceWithParametersAndAutoCompletion(viewModelType, dataContext);
                }
                catch (InvalidOperationException)
                {
                    // No constructor takes the data context.
                }
            }

            return (IViewModel)_typeFactory.CreateInstance(viewModelType);
        }
    }

    public static class ViewModelFactoryExtensions
    {
        public static TViewModel CreateViewModel<TViewModel>(this IViewModelFactory viewModelFactory, object dataContext, object tag = null)
            where TViewModel : IViewModel
        {
            return (TViewModel)viewModelFactory.CreateViewModel(typeof(TViewModel), dataContext, tag);
        }
    }

    public interface IViewModelManager
    {
        IEnumerable<IViewModel> ActiveViewModels { get; }
        void RegisterViewModelInstance(IViewModel viewModel);
        void UnregisterViewModelInstance(IViewModel viewModel);
        IViewModel GetViewModel(int uniqueIdentifier);
        IViewModel[] GetViewModelsOfModel(object model);
        TViewModel GetFirstOrDefaultInstance<TViewModel>() where TViewModel : IViewModel;
    }

    public class ViewModelManager : IViewModelManager
    {
        private readonly List<IViewModel> _viewModels = new List<IViewModel>();

        public IEnumerable<IViewModel> ActiveViewModels
        {
            get
            {
                lock (_viewModels)
                {
                    return _viewModels.ToList();
                }
            }
        }

        /// <summary>
        /// A null view model is added to the list in this stub, unlike Catel, which throws an
        /// ArgumentNullException for it.
        /// </summary>
        public void RegisterViewModelInstance(IViewModel viewModel)
        {
            lock (_viewModels)
            {
                _viewModels.Add(viewModel);
            }
        }

        public void UnregisterViewModelInstance(IViewModel viewModel)
        {
            lock (_viewModels)
            {
                _viewModels.Remove(viewModel);
            }
        }

        public IViewModel GetViewModel(int uniqueIdentifier) => ActiveViewModels.FirstOrDefault(vm => vm.UniqueIdentifier == uniqueIdentifier);

        /// <summary>
        /// The live view models that have <paramref name="model"/> in one of their [Model] properties.
        /// </summary>
        public IViewModel[] GetViewModelsOfModel(object model) =>
            ActiveViewModels.OfType<ViewModelBase>().Where(vm => vm.GetModels().Any(m => ReferenceEquals(m, model))).Cast<IViewModel>().ToArray();

        public TViewModel GetFirstOrDefaultInstance<TViewModel>()
            where TViewModel : IViewModel
        {
            return ActiveViewModels.OfType<TViewModel>().FirstOrDefault();
        }
    }
}

namespace Catel.MVVM.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public interface IView
    {
        IViewModel ViewModel { get; }
        object DataContext { get; set; }
    }

    public interface IViewManager
    {
        IView[] ActiveViews { get; }
        void RegisterView(IView view);
        void UnregisterView(IView view);
        IView[] GetViewsOfViewModel(IViewModel viewModel);
    }

    public class ViewManager : IViewManager
    {
        private readonly List<IView> _views = new List<IView>();

        public IView[] ActiveViews
        {
            get
            {
                lock (_views)
                {
                    return _views.ToArray();
                }
            }
        }

        /// <summary>
        /// A null view is added to the list in this stub, unlike Catel, which throws an
        /// ArgumentNullException for it.
        /// </summary>
        public void RegisterView(IView view)
        {
            lock (_views)
            {
                if (!_views.Contains(view))
                {
                    _views.Add(view);
                }
            }
        }

        public void UnregisterView(IView view)
        {
            lock (_views)
            {
                _views.Remove(view);
            }
        }

        public IView[] GetViewsOfViewModel(IViewModel viewModel) => ActiveViews.Where(v => ReferenceEquals(v.ViewModel, viewModel)).ToArray();
    }
}

namespace Catel
{
    using Catel.Configuration;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Runtime.Serialization;
    using Catel.Runtime.Serialization.Xml;
    using Catel.Services;

    /// <summary>
    /// The services Catel's core registers by default.
    /// </summary>
    internal static class CoreRegistrations
    {
        public static void Register(IServiceLocator serviceLocator)
        {
            serviceLocator.RegisterType<ICommandManager, CommandManager>();
            serviceLocator.RegisterType<IViewModelManager, ViewModelManager>();
            serviceLocator.RegisterType<IViewModelFactory, ViewModelFactory>();
            serviceLocator.RegisterType<MVVM.Views.IViewManager, MVVM.Views.ViewManager>();
            serviceLocator.RegisterType<IConfigurationService, ConfigurationService>();
            serviceLocator.RegisterType<IProcessService, ProcessService>();
            serviceLocator.RegisterType<ILanguageService, LanguageService>();
            serviceLocator.RegisterType<ISerializer, XmlSerializer>();
            serviceLocator.RegisterType<ISerializationConfiguration, XmlSerializationConfiguration>();
        }
    }
}
