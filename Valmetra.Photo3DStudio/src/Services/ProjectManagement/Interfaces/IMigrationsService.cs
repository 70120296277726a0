using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces
{
    public interface IMigrationsService
    {
        /// <summary>
        /// Completes once the migrations have been applied.
        /// </summary>
        Task ApplyMigrations();
    }
}
