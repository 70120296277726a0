/*
 * Relays simulated position notifications from the FakeRotationProvider it is given.
 * SetDegreesPerNotify and DisableNotifications only pass an interval on to that provider. During
 * RotateDegrees, the provider then calls FeedbackReceived once per interval, and FeedbackReceived
 * raises CurrentDegreesNotifyReceived.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    internal sealed class FakeRotationFeedbackProvider : IRotationFeedbackProvider
    {
        private readonly FakeRotationProvider _rotationProvider;

        public FakeRotationFeedbackProvider(FakeRotationProvider rotationProvider)
        {
            this._rotationProvider = rotationProvider;
        }

        public event TypedEventHandler<IRotationFeedbackProvider, double> CurrentDegreesNotifyReceived;

        public async Task DisableNotifications()
        {
            // An interval of 0 switches the rotation provider to its audio-tone mode, where no
            // notifications are raised.
            this._rotationProvider.SetDegreesPerNotify(0.0);
            await Task.CompletedTask.ConfigureAwait(false);
        }

        public async Task<double> GetCurrentDegrees()
        {
            // Always reports 0 degrees, whatever position the rotation provider tracks.
            return await Task.FromResult(0).ConfigureAwait(false);
        }

        public Task SetDegreesPerNotify(double degrees)
        {
            if (degrees <= 0.0)
            {
                throw new ArgumentException("Notifications degrees interval must be positive.");
            }

            this._rotationProvider.SetDegreesPerNotify(degrees);
            return Task.CompletedTask;
        }

        internal void FeedbackReceived(double degrees)
        {
            this.CurrentDegreesNotifyReceived?.Invoke(this, degrees);
        }
    }
}
