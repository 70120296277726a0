using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IProductCodeProviderService
    {
        /// <summary>
        /// Asks for the project's product code where the settings want one; false when the user declines.
        /// </summary>
        Task<bool> RequestProductCode(Project project);
    }
}
