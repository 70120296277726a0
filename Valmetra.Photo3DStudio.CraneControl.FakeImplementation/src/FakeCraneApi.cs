/*
 * Assembles a simulated crane from an info provider and a movement provider, with no real hardware
 * connection. During initialization it first awaits the crane info query. It then hands both
 * providers to the base class, which initializes them as components.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.CraneControl.FakeImplementation
{
    public class FakeCraneApi : ComponentBasedDeviceApiBase, ICraneApi
    {
        private readonly FakeCraneInfoProvider _fakeCraneInfoProvider;
        private readonly FakeCraneMovementProvider _fakeCraneMovementProvider;

        public FakeCraneApi()
        {
            _fakeCraneInfoProvider = new FakeCraneInfoProvider();
            // The info provider must exist first, because the movement provider's constructor
            // reads the position limits from it.
            _fakeCraneMovementProvider = new FakeCraneMovementProvider(_fakeCraneInfoProvider);
        }

        public string ConnectionInfo => "";

        protected override async Task OnInitializing()
        {
            var components = new List<ITurntableApiComponent>
            {
                // add all crane api sub components here that should be initialized as well
                _fakeCraneInfoProvider,
                _fakeCraneMovementProvider
            };

            // Retrieve characteristics of connected crane
            await _fakeCraneInfoProvider.GetCraneInfo().ConfigureAwait(false);

            // Runs only after the crane info query has completed, so the components are
            // initialized after that query.
            InitializeComponents(components);
        }
    }
}
