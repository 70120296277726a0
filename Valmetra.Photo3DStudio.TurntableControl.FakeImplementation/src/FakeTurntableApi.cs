/*
 * Assembles the simulated turntable from its fake providers and hands them to the component-based
 * base class. The constructor links the rotation and feedback providers in both directions, so an
 * interval set on the feedback provider changes how the rotation provider reports. OnInitializing
 * then passes all five providers to InitializeComponents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.FakeImplementation
{
    public sealed class FakeTurntableApi : ComponentBasedDeviceApiBase, ITurntableApi
    {
        public FakeTurntableApi()
        {
            this._engineLockControlProvider = new FakeEngineLockControlProvider();
            this._accelerationControlProvider = new FakeAccelerationControlProvider();
            this._versionInfoProvider = new FakeVersionInfoProvider();
            this._rotationProvider = new FakeRotationProvider();
            this._rotationFeedbackProvider = new FakeRotationFeedbackProvider(this._rotationProvider);
            // Without this back link, enabling notifications and then rotating would call
            // FeedbackReceived on a null reference.
            _rotationProvider.SetFeedbackProvider(_rotationFeedbackProvider);
        }

        protected override Task OnInitializing()
        {
            // Every provider, including the feedback provider, is listed so that the base class
            // initializes all of them.
            var components = new List<ITurntableApiComponent>
            {
                this._rotationProvider,
                this._accelerationControlProvider,
                this._engineLockControlProvider,
                this._versionInfoProvider,
                this._rotationFeedbackProvider
            };
            this.InitializeComponents(components);
            return Task.CompletedTask;
        }

        public string ConnectionInfo => "";

        private readonly FakeRotationProvider _rotationProvider;
        private readonly FakeRotationFeedbackProvider _rotationFeedbackProvider;
        private readonly FakeVersionInfoProvider _versionInfoProvider;
        private readonly FakeEngineLockControlProvider _engineLockControlProvider;
        private readonly FakeAccelerationControlProvider _accelerationControlProvider;
    }
}
