/*
 * Contract for Squirrel-based application updates: check for an update, fetch release notes, and
 * install with progress reported as an int, each result nullable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Squirrel;
using Valmetra.Photo3DStudio.Activation.Common;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IApplicationUpdateService
    {
        Task<UpdateInfo?> CheckForUpdate();

        Task<IReadOnlyCollection<ReleaseInfo>?> GetReleaseNotes();

        Task<ReleaseEntry?> UpdateApp(Action<int> progress = null);
    }
}
