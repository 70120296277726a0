/*
 * Customizes view-model creation for project settings groups. When the data context is one of five
 * known settings-group models, it builds the matching view model through the type factory. The
 * model is passed in, and the factory fills the remaining constructor parameters. Any other data
 * context falls back to the base factory.
 */
using System;

using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;

using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels;

namespace Valmetra.Photo3DStudio.Services.DefaultServicesImplementations
{
    public sealed class CustomViewModelFactory : ViewModelFactory
    {
        public CustomViewModelFactory(ITypeFactory typeFactory, IServiceLocator serviceLocator)
            : base(typeFactory, serviceLocator)
        { }

        public override IViewModel CreateViewModel(Type viewModelType, object dataContext, object tag = null)
        {
            // For the five matched types, the choice depends only on the runtime type of
            // dataContext, and viewModelType and tag are ignored. A null context reaches the
            // default branch.
            return dataContext switch
            {
                TurntableSettingsGroup e => this.GetTypeFactory().CreateInstanceWithParametersAndAutoCompletion<TurntableSettingsGroupViewModel>(e),
                PhotoShootingSettingsGroup e => this.GetTypeFactory().CreateInstanceWithParametersAndAutoCompletion<PhotoShootingSettingsGroupViewModel>(e),
                LightControlSettingsGroup e => this.GetTypeFactory().CreateInstanceWithParametersAndAutoCompletion<LightControlSettingsGroupViewModel>(e),
                QuickSaveSettingsGroup e => this.GetTypeFactory().CreateInstanceWithParametersAndAutoCompletion<QuickSaveSettingsGroupViewModel>(e),
                AutoSaveSettingsGroup e => this.GetTypeFactory().CreateInstanceWithParametersAndAutoCompletion<AutoSaveSettingsGroupViewModel>(e),
                _ => base.CreateViewModel(viewModelType, dataContext, tag)
            };
        }
    }
}
