/*
 * Describes the speed range and conversions of the three legacy turntable profiles that the
 * rotation provider chooses between. LegacyTurntableInfoCommon maps degrees per second linearly to
 * a firmware unit, clamps it, adds an offset and multiplies by 25. It derives acceleration from
 * the speed range through a power curve and LerpRounded. LegacyTurntableInfoSynchro multiplies by
 * 800 and clamps to 100..8000 for both speed and acceleration, then scales acceleration by 0.4.
 * The three static instances hold only readonly fields or constants and are shared.
 */
using System;
using Valmetra.Photo3DStudio.Common.Extensions;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    /// <summary>
    /// Exposes a speed range in degrees per second and converts speeds and accelerations to the
    /// integers the firmware expects.
    /// </summary>
    internal abstract class LegacyTurntableInfo
    {
        public abstract double MinDegreesPerSecond { get; }

        public abstract double MaxDegreesPerSecond { get; }
        
        public abstract int ConvertDegreesPerSecondToFirmwareSpeed(double degreesPerSecond);

        public abstract int ConvertDegreesPerSecondSquaredToFirmwareAcceleration(
            double degreesPerSecondSquared);

        /// <summary>
        /// Lantelin covers 8 to 96 units at 1 degree each, so 8 to 96 degrees per second.
        /// </summary>
        public static readonly LegacyTurntableInfo Lantelin = new LegacyTurntableInfoCommon(8, 96, -7, 1, 10);

        /// <summary>
        /// Units of 0.015625 degrees per second over 8..320 units give 0.125 to 5 degrees per
        /// second, with no offset and an acceleration factor of 0.5.
        /// </summary>
        public static readonly LegacyTurntableInfo Rd120 = new LegacyTurntableInfoCommon(8, 320, 0, 0.015625, 0.5);
        
        /// <summary>
        /// Uses its own fixed conversion instead of the common formula.
        /// </summary>
        public static readonly LegacyTurntableInfo Rd120Synchro = new LegacyTurntableInfoSynchro();
    }

    internal class LegacyTurntableInfoCommon : LegacyTurntableInfo
    {
        private readonly int _minFirmwareValue;
        private readonly int _maxFirmwareValue;
        /// <summary>
        /// Added to the clamped unit before multiplying by 25; Lantelin's -7 turns the minimum 8
        /// units into 25.
        /// </summary>
        private readonly int _firmwareValueOffset;
        private readonly double _firmwareValueToDegreesPerSecondFactor;
        /// <summary>
        /// Scales the acceleration value after subtracting 5: an input of 9 gives 4 * 10 = 40 for
        /// Lantelin and 4 * 0.5 = 2 for Rd120.
        /// </summary>
        private readonly double _transmitAccelerationConversionFactor;

        public LegacyTurntableInfoCommon(
            int minFirmwareValue, int maxFirmwareValue, int firmwareValueOffset,
            double firmwareValueToDegreesPerSecondFactor, double transmitAccelerationConversionFactor)
        {
            _minFirmwareValue = minFirmwareValue;
            _maxFirmwareValue = maxFirmwareValue;
            _firmwareValueOffset = firmwareValueOffset;
            _firmwareValueToDegreesPerSecondFactor = firmwareValueToDegreesPerSecondFactor;
            _transmitAccelerationConversionFactor = transmitAccelerationConversionFactor;
        }

        public override double MinDegreesPerSecond => _minFirmwareValue * _firmwareValueToDegreesPerSecondFactor;

        public override double MaxDegreesPerSecond => _maxFirmwareValue * _firmwareValueToDegreesPerSecondFactor;
        
        /// <summary>
        /// Example for Lantelin: 20 degrees per second gives 20 units, clamped to 8..96, then (20 - 7) *
        /// 25 = 325 is sent.
        /// </summary>
        public override int ConvertDegreesPerSecondToFirmwareSpeed(double degreesPerSecond)
        {
            // Convert.ToInt32 rounds half to even. For Rd120 at 0.1 degrees per second this gives
            // 6.4, rounded to 6, raised to 8, and sent as 200.
            int firmwareValue = Convert.ToInt32(degreesPerSecond / _firmwareValueToDegreesPerSecondFactor);
            
            if (firmwareValue < _minFirmwareValue)
            {
                firmwareValue = _minFirmwareValue;
            }

            if (firmwareValue > _maxFirmwareValue)
            {
                // Lantelin at 200 degrees per second is cut to 96 units, giving (96 - 7) * 25 =
                // 2225.
                firmwareValue = _maxFirmwareValue;
            }

            return (firmwareValue + _firmwareValueOffset) * 25;
        }

        public override int ConvertDegreesPerSecondSquaredToFirmwareAcceleration(
            double degreesPerSecondSquared)
        {
            // Normalizes against the speed range: Lantelin at 52 gives (52 - 8) / 88 = 0.5.
            double newValue = (degreesPerSecondSquared - MinDegreesPerSecond) / (MaxDegreesPerSecond - MinDegreesPerSecond);
            // Negative ratios become 0 before the 0.3 power, so the result is at least 0.4. A
            // ratio of 0.5 gives about 0.812 + 0.4 = 1.212, and any ratio above roughly 0.18
            // reaches the upper clamp.
            newValue = Math.Pow(Math.Max(0, newValue), 0.3) + 0.4;

            if (newValue < 0)
            {
                newValue = 0;
            }

            if (newValue > 1)
            {
                newValue = 1;
            }

            int firmwareValue = MathExtensions.LerpRounded(99, 9, newValue, MidpointRounding.ToEven);

            // Convert.ToInt32 rounds half to even, so 10 gives (10 - 5) * 0.5 = 2.5 and becomes 2
            // for Rd120.
            int firmwareValuePm = Convert.ToInt32((firmwareValue - 5) * _transmitAccelerationConversionFactor);

            // Logs the input and every intermediate on each call so a conversion can be traced.
            Log.Information("Converting acceleration for legacy firmware {@Values}", new
            {
                DegreesPerSecondSquared = degreesPerSecondSquared,
                NewValue = newValue,
                MinDegreesPerSecond = MinDegreesPerSecond,
                MaxDegreesPerSecond = MaxDegreesPerSecond,
                FirmwareValue = firmwareValue,
                FirmwareValuePm = firmwareValuePm,
                _minFirmwareValue,
                _maxFirmwareValue,
                _firmwareValueOffset,
                _firmwareValueToDegreesPerSecondFactor
            });

            return firmwareValuePm;
        }
    }

    internal class LegacyTurntableInfoSynchro : LegacyTurntableInfo
    {
        private const int MinFirmwareSpeed = 100;
        private const int MaxFirmwareSpeed = 8000;
        private const double SpeedToAccelerationMultiplier = 0.4;
        private const double MinFirmwareAcceleration = 40;
        private const double MaxFirmwareAcceleration = 3200;
        private const double DegreesPerSecondToFirmwareValueMultiplier = 800;

        /// <summary>
        /// These limits match the 100..8000 clamp divided by 800.
        /// </summary>
        public override double MinDegreesPerSecond => 0.125;
        public override double MaxDegreesPerSecond => 10;

        public override int ConvertDegreesPerSecondToFirmwareSpeed(double degreesPerSecond)
        {
            // 2.5 degrees per second gives 2000; 0.1 gives 80, raised to 100; 12 gives 9600, cut
            // to 8000.
            int firmwareValue = Convert.ToInt32(degreesPerSecond * DegreesPerSecondToFirmwareValueMultiplier);
            
            if (firmwareValue < MinFirmwareSpeed)
            {
                firmwareValue = MinFirmwareSpeed;
            }

            if (firmwareValue > MaxFirmwareSpeed)
            {
                firmwareValue = MaxFirmwareSpeed;
            }

            return firmwareValue;
        }
        
        public override int ConvertDegreesPerSecondSquaredToFirmwareAcceleration(
            double degreesPerSecondSquared)
        {
            // Uses the same 800 scale and speed clamp, then multiplies by 0.4: 5 gives 4000, then
            // 1600, and any input of 10 or more gives 3200.
            double firmwareValue = degreesPerSecondSquared * DegreesPerSecondToFirmwareValueMultiplier;

            if (firmwareValue < MinFirmwareSpeed)
            {
                firmwareValue = MinFirmwareSpeed;
            }

            if (firmwareValue > MaxFirmwareSpeed)
            {
                firmwareValue = MaxFirmwareSpeed;
            }

            return Convert.ToInt32(firmwareValue * SpeedToAccelerationMultiplier);
        }
    }
}
