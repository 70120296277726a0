using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FluentAssertions;
using FluentAssertions.Numeric;
using OneOf;
using OneOf.Types;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.Services
{
    /// <summary>
    /// Controls the brightness of the turntable lights.
    /// </summary>
    /// <remarks>This class implements <see cref="ILightsControlService"/>.</remarks>
    public class LightsControlService : ILightsControlService
    {
        #region Fields

        /// <summary>
        /// The API for accessing the devices.
        /// </summary>
        private readonly IValmetraDevicesManagerService _devices;

        /// <summary>
        /// The task that is used to update brightness for the devices.
        /// </summary>
        private Task? _brightnessUpdateTask;

        /// <summary>
        /// The brightness updates that are to be queued.
        /// </summary>
        private readonly Dictionary<OneOf<int, All>, (bool, double)> _pendingUpdates = new();

        /// <summary>
        /// The synchronization root object.
        /// </summary>
        private readonly object _syncRoot = new();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the service.
        /// </summary>
        /// <param name="devices">The API for accessing the devices.</param>
        public LightsControlService(IValmetraDevicesManagerService devices)
        {
            _devices = devices;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public void PostBrightnessUpdate(OneOf<int, All> channel, double brightness)
        {
            // Values outside 0 to 1 throw here, before any lock is taken or anything is queued.
            brightness.Should().BeInRange(0.0d, 1.0d);
            lock (_syncRoot)
            {
                // A null task means no update is running, so this request starts at once.
                // Otherwise it is stored and only the latest value per channel is kept.
                if (_brightnessUpdateTask is null)
                {
                    StartBrightnessUpdateTask(channel, brightness);
                }
                else
                {
                    // A later post for the same channel overwrites the earlier one, so only the
                    // last requested brightness is sent.
                    _pendingUpdates[channel] = (true, brightness);
                }
            }
        }

        /// <summary>
        /// Starts a new background task that executes a brightness update.
        /// </summary>
        /// <param name="channel">The updated channel.</param>
        /// <param name="brightness">The updated brightness.</param>
        private void StartBrightnessUpdateTask(OneOf<int, All> channel, double brightness)
        {
            // This is always called while the lock is held, so the task field and the pending
            // queue change together.
            _brightnessUpdateTask = Task.Run(() => ExecuteChangeBrightness(channel, brightness));
        }

        /// <summary>
        /// Executes a brightness update.
        /// </summary>
        /// <param name="channel">The updated channel.</param>
        /// <param name="brightness">The updated brightness.</param>
        private async Task ExecuteChangeBrightness(OneOf<int, All> channel, double brightness)
        {
            // Failures are logged and not rethrown, so the code below still runs and drains the
            // queue. A failed update never leaves the task field set.
            try
            {
                var lightControlProvider = _devices.TurnTableApi?.GetComponent<ILightControlProvider>();
                if (lightControlProvider is null)
                {
                    Log.Error("Unable to get ILightControlProvider component while executing {ServiceName} brightness update runner",
                        nameof(LightsControlService));
                }
                else
                {
                    // Brightness is scaled from 0 to 1 into 0 to 255 with rounding. For example,
                    // 0.5 gives 127.5, which rounds to 128, and 1.0 gives 255.
                    byte converted = Convert.ToByte(brightness * 255);
                    // A channel number sets one lamp, and All sets the shared brightness of all
                    // lamps.
                    await channel.Match(i => lightControlProvider.SetLampBrightness(i, converted), all => lightControlProvider.SetCommonBrightness(converted))
                        .ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error occured while updating brightness in {ServiceName}",
                    nameof(LightsControlService));
            }

            // Only one pending update is started per run. The new task repeats this step when it
            // finishes, so queued channels are sent one after another.
            lock (_syncRoot)
            {
                foreach ((OneOf<int, All> key, (bool shouldUpdate, double update)) in _pendingUpdates)
                {
                    if (!shouldUpdate)
                    {
                        continue;
                    }

                    // The entry is marked done instead of removed. The return right after means
                    // enumeration never continues over the changed dictionary.
                    _pendingUpdates[key] = (false, 0.0);
                    StartBrightnessUpdateTask(key, update);
                    return;
                }

                // When no entry is pending, clearing the task lets the next post start immediately
                // instead of being queued.
                _brightnessUpdateTask = null;
            }
        }

        #endregion
    }
}
