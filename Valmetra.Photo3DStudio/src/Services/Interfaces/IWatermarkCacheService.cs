/*
 * Contract returning a cached watermark image entry for a file path.
 */
namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IWatermarkCacheService
    {
        WatermarkImageCacheEntry GetWatermark(string path);
    }
}
