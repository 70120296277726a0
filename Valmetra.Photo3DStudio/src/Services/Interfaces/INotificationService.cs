/*
 * Contract for announcing finished exports to a local path or to the cloud.
 */
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface INotificationService
    {
        Task ShowExportCompleted(string path);

        Task ShowExportToCloudCompleted(string photoSetId);
    }
}
