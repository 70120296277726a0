/*
 * Shows the product code dialog before shooting when the configuration asks for it, prefilled with
 * the project's current code. The entered code is written back only when the dialog is confirmed.
 * With the setting off it returns true and shows nothing.
 */
namespace Valmetra.Photo3DStudio.Services;

using System.Threading.Tasks;
using Catel.IoC;
using Catel.Services;
using Interfaces;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ViewModels;

/// <summary>
/// Asks for the project's product code in <see cref="ProductCodeDialogViewModel"/> when the
/// project-management setting wants one before shooting.
/// </summary>
internal class ProductCodeProviderService : IProductCodeProviderService
{
    private readonly IApplicationConfigurationProviderService _applicationConfiguration;
    private readonly IUIVisualizerService _uiVisualizerService;
    private readonly ITypeFactory _typeFactory;

    public ProductCodeProviderService(IApplicationConfigurationProviderService applicationConfiguration, IUIVisualizerService uiVisualizerService, ITypeFactory typeFactory)
    {
        _applicationConfiguration = applicationConfiguration;
        _uiVisualizerService = uiVisualizerService;
        _typeFactory = typeFactory;
    }

    public async Task<bool> RequestProductCode(Project project)
    {
        if (!_applicationConfiguration.Configuration.ProjectManagement.RequestProductCodeBeforeShooting)
        {
            return true;
        }

        // The type factory builds the view model and fills in its constructor dependencies.
        var viewModel = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<ProductCodeDialogViewModel>();
        viewModel.ProductCode = project.ProductCode;
        // ShowDialogAsync yields a nullable bool; both false and null count as declined, and the
        // project's code stays as it was.
        if (await _uiVisualizerService.ShowDialogAsync(viewModel).ConfigureAwait(false) != true)
        {
            return false;
        }

        project.ProductCode = viewModel.ProductCode;
        return true;
    }
}
