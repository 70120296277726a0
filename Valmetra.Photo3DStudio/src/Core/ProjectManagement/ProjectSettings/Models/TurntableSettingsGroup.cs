/*
 * Stores turntable motion settings as fractions and converts them to absolute values. It asks the
 * turntable's rotation provider for its initial and maximum allowed speed and passes both,
 * together with the fraction, to Lerp. Both async methods need a non-null api and make two
 * provider calls, one after the other.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Catel.Data;
using FluentAssertions;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public class TurntableSettingsGroup : ProjectSettingsGroupBase
    {
        public static readonly PropertyData RelativeTargetSpeedProperty = RegisterProperty(nameof(RelativeTargetSpeed), typeof(double));
        public static readonly PropertyData RelativeAccelerationProperty = RegisterProperty(nameof(RelativeAcceleration), typeof(double));
        /// <summary>
        /// Registered with a default of true, matching the DefaultValue attribute on the property;
        /// the other two properties get their starting values in the constructor.
        /// </summary>
        public static readonly PropertyData IsAccelerationAutoControlEnabledProperty = RegisterProperty(nameof(IsAccelerationAutoControlEnabled), typeof(bool), true);

        public double RelativeTargetSpeed
        {
            get => GetValue<double>(RelativeTargetSpeedProperty);
            set => SetValue(RelativeTargetSpeedProperty, value);
        }

        public double RelativeAcceleration
        {
            get => GetValue<double>(RelativeAccelerationProperty);
            set => SetValue(RelativeAccelerationProperty, value);
        }

        [DefaultValue(true)]
        public bool IsAccelerationAutoControlEnabled
        {
            get => GetValue<bool>(IsAccelerationAutoControlEnabledProperty);
            set => SetValue(IsAccelerationAutoControlEnabledProperty, value);
        }

        public async Task<double> GetAbsoluteTargetSpeedAsync(ITurntableApi api)
        {
            // Throws when api is null, before any turntable query is made.
            api.Should().NotBeNull();

            var rotationProvider = api.GetComponent<IRotationProvider>();
            var initialSpeed = await rotationProvider.GetInitialSpeed().ConfigureAwait(false);
            var maxAllowedSpeed = await rotationProvider.GetMaxAllowedSpeed().ConfigureAwait(false);

            // The relative setting is the factor passed to Lerp between the two queried speeds.
            return initialSpeed.Lerp(maxAllowedSpeed, RelativeTargetSpeed);
        }

        public async Task<double> GetAbsoluteAccelerationAsync(ITurntableApi api)
        {
            api.Should().NotBeNull();

            var rotationProvider = api.GetComponent<IRotationProvider>();
            // Awaited without ConfigureAwait(false), so unlike the target-speed method the
            // continuation resumes on the captured context.
            var initialSpeed = await rotationProvider.GetInitialSpeed();
            var maxAllowedSpeed = await rotationProvider.GetMaxAllowedSpeed();

            // Uses the same speed bounds as GetAbsoluteTargetSpeedAsync, with RelativeAcceleration
            // as the factor.
            return initialSpeed.Lerp(maxAllowedSpeed, RelativeAcceleration);
        }

        public TurntableSettingsGroup()
        {
            // Both fractions start at 0.5.
            RelativeAcceleration = 0.5;
            RelativeTargetSpeed = 0.5;
        }
    }
}
