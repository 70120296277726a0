/*
 * Simulates a camera's exposure settings in memory. The constructor builds fixed lists of ISO,
 * shutter speed and aperture values, and the first entry of each list becomes the current value.
 * Each setter stores the value it receives, raises the matching changed event synchronously, and
 * returns an already-completed task. Each getter returns the stored value wrapped in a completed
 * task. Setters do not check the value against the available lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Fake
{
    public class FakeBasicPhotoShootingSettingsProvider : IBasicPhotoShootingSettingsProvider
    {
        /// <summary>
        /// Current values read by the getters. The constructor seeds each one, and only the
        /// matching setter replaces it afterwards.
        /// </summary>
        private ICameraPropertyValue _currentShutterSpeed;
        private ICameraPropertyValue _currentAperture;
        private ICameraPropertyValue _currentIso;

        public FakeBasicPhotoShootingSettingsProvider()
        {
            // Each list is a fixed array of five entries in the order written here, so enumerating
            // it always gives the same sequence.
            AvailableIsoValues = new FakeCameraProperty[]
            {
                new("100"), new("200"), new("400"), new("800"), new("1000")
            };
            AvailableShutterSpeedValues = new FakeCameraProperty[]
            {
                new("4"), new("2"), new("1"), new("1/2"), new("1/4")
            };
            AvailableApertureValues = new FakeCameraProperty[]
            {
                new("1.4"), new("2"), new("2.8"), new("4"), new("5.6")
            };

            // First() cannot throw here because each array was just filled with five entries, so
            // ISO starts at "100", shutter speed at "4" and aperture at "1.4".
            _currentIso = AvailableIsoValues.First();
            _currentShutterSpeed = AvailableShutterSpeedValues.First();
            _currentAperture = AvailableApertureValues.First();
        }

        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue>? ShutterSpeedChanged;
        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue>? ApertureChanged;
        public event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue>? IsoChanged;
        public IEnumerable<ICameraPropertyValue> AvailableShutterSpeedValues { get; }
        public IEnumerable<ICameraPropertyValue> AvailableApertureValues { get; }
        public IEnumerable<ICameraPropertyValue> AvailableIsoValues { get; }

        public Task SetShutterSpeed(ICameraPropertyValue shutterSpeed)
        {
            // The field is updated before the event fires, so a handler that calls GetShutterSpeed
            // already sees the new value.
            _currentShutterSpeed = shutterSpeed;
            ShutterSpeedChanged?.Invoke(this, shutterSpeed);
            return Task.CompletedTask;
        }
        
        public Task SetAperture(ICameraPropertyValue aperture)
        {
            _currentAperture = aperture;
            // The event runs on the caller's thread before the completed task is returned.
            ApertureChanged?.Invoke(this, aperture);
            return Task.CompletedTask;
        }
        
        public Task SetIso(ICameraPropertyValue iso)
        {
            // The new ISO is stored first, so IsoChanged handlers and later GetIso calls agree on
            // the same value.
            _currentIso = iso;
            IsoChanged?.Invoke(this, iso);
            return Task.CompletedTask;
        }

        public Task<ICameraPropertyValue> GetShutterSpeed()
        {
            // Nothing is awaited, so the returned task is already complete when the caller gets
            // it.
            return Task.FromResult(_currentShutterSpeed);
        }

        public Task<ICameraPropertyValue> GetAperture()
        {
            return Task.FromResult(_currentAperture);
        }

        public Task<ICameraPropertyValue> GetIso()
        {
            return Task.FromResult(_currentIso);
        }
    }
}
