/*
 * Wraps Squirrel update checks and installs, plus a release-notes query to the activation service,
 * and logs each step with Serilog. Checking for updates and fetching release notes are also timed
 * as SerilogTimings operations. CheckForUpdate and GetReleaseNotes catch failures and return null,
 * so a null result can mean either that there is nothing to report or that an error occurred.
 * UpdateApp logs a failure and then rethrows it. Each Squirrel call creates and disposes its own
 * UpdateManager against the same release feed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Activation.Common;
using Valmetra.Photo3DStudio.Services.Interfaces;
using SerilogTimings;
using Serilog;
using Squirrel;

namespace Valmetra.Photo3DStudio.Services
{
    internal class ApplicationUpdateService : IApplicationUpdateService
    {
        private readonly IActivationServiceClient _activationServiceClient;

        public ApplicationUpdateService()
        {
            _activationServiceClient = new ActivationServiceClient(new Uri("https://activation.vendor.example"));
        }

        public async Task<UpdateInfo?> CheckForUpdate()
        {
            
            // The operation is completed on success or given the exception on failure, so the
            // timing log shows which of the two happened.
            using var op = Operation.Begin("Checking for update");
            try
            {
                Log.Information("Starting check for update");
                using var mgr = new UpdateManager("https://releases.vendor.example");
                var updateInfo = await mgr.CheckForUpdate().ConfigureAwait(false);
                if (updateInfo == null)
                {
                    Log.Information("No updates available");
                }
                else
                {
                    Log.Information("Update info received {@UpdateInfo}", updateInfo);
                }

                op.Complete();
                return updateInfo;
            }
            catch (Exception e)
            {
                // Any failure, network errors included, is recorded on the timing and turned into
                // null, which callers cannot tell apart from "no update available".
                op.SetException(e);
                return null;
            }
        }

        public async Task<IReadOnlyCollection<ReleaseInfo>?> GetReleaseNotes()
        {
            using var op = Operation.Begin("Getting release notes from service");
            try
            {
                var releaseNoteResult = await _activationServiceClient.GetReleases().ConfigureAwait(false);
                op.Complete();
                return releaseNoteResult;
            }
            catch (HttpRequestException e)
            {
                // An unreachable service is treated as expected: it is logged as a warning, and
                // the timing is completed rather than marked as failed.
                Log.Warning("Cannot connect to activation service {HttpMessage}", e.Message);
                op.Complete();
                return null;
            }
            catch (Exception e)
            {
                op.SetException(e);
                return null;
            }
        }

        public async Task<ReleaseEntry?> UpdateApp(Action<int> progress = null)
        {
            try
            {
                Log.Information("Starting application update");
                using var mgr = new UpdateManager("https://releases.vendor.example");

                // progress receives Squirrel's integer progress values during the update; a null
                // callback is passed through unchanged.
                var releaseEntry = await mgr.UpdateApp(progress).ConfigureAwait(false);
                Log.Information("Application update finished {@ReleaseEntry}", releaseEntry);

                return releaseEntry;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during application update");
                // Unlike the two methods above, an update failure reaches the caller after it has
                // been logged.
                throw;
            }
        }
    }
}
