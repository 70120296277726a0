/*
 * Catel language service that also exposes its current NGettext translation catalog.
 */
using Catel.Services;
using NGettext;

namespace Valmetra.Photo3DStudio.Services.Localization.Interfaces
{
    public interface ILanguageServiceExtended : ILanguageService
    {
        ICatalog CurrentCatalog { get; }
    }
}
