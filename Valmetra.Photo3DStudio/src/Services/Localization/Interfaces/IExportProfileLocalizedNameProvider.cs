/*
 * Contract giving the localized display name for an export profile type.
 */
using System;

namespace Valmetra.Photo3DStudio.Services.Localization.Interfaces
{
    public interface IExportProfileLocalizedNameProvider
    {
        string GetExportProfileName(Type exportProfileType);
    }
}
