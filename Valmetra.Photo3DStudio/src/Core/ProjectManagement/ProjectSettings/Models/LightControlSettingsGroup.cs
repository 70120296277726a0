/*
 * Settings group whose light-control options are Catel registered properties. It holds whether
 * lamps are enabled, whether brightness is locked together, whether lights turn off on exit, and
 * the lamp list. The constructor starts with an empty lamp list and enables lamps, and it leaves
 * the other two flags unset.
 */
using System.Collections.Generic;
using Catel.Data;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public class LightControlSettingsGroup : ProjectSettingsGroupBase
    {
        public bool AreLampsEnabled
        {
            get { return GetValue<bool>(AreLampsEnabledProperty); }
            set { SetValue(AreLampsEnabledProperty, value); }
        }

        public static readonly PropertyData AreLampsEnabledProperty = RegisterProperty(nameof(AreLampsEnabled), typeof(bool), null);

        public bool IsBrightnessLockedTogether
        {
            get { return GetValue<bool>(IsBrightnessLockedTogetherProperty); }
            set { SetValue(IsBrightnessLockedTogetherProperty, value); }
        }

        public static readonly PropertyData IsBrightnessLockedTogetherProperty = RegisterProperty(nameof(IsBrightnessLockedTogether), typeof(bool), null);

        public bool ShouldTurnOffLightsOnExit
        {
            get { return GetValue<bool>(ShouldTurnOffLightsOnExitProperty); }
            set { SetValue(ShouldTurnOffLightsOnExitProperty, value); }
        }

        public static readonly PropertyData ShouldTurnOffLightsOnExitProperty = RegisterProperty(nameof(ShouldTurnOffLightsOnExit), typeof(bool), null);

        /// <summary>
        /// The list is typed as read-only, so a new lamp set, such as one returned by
        /// LightControlLayouts.GenerateLayout, is assigned whole rather than edited in place.
        /// </summary>
        public IReadOnlyList<Lamp> Lamps
        {
            get { return GetValue<IReadOnlyList<Lamp>>(LampsProperty); }
            set { SetValue(LampsProperty, value); }
        }

        public static readonly PropertyData LampsProperty = RegisterProperty(nameof(Lamps), typeof(IReadOnlyList<Lamp>), null);

        public LightControlSettingsGroup()
        {
            // Lamps starts empty rather than null, so code that enumerates it finds no lamps.
            // Passing it as oldLamps to GenerateLayout then gives every lamp the 0.5 brightness
            // default.
            Lamps = new Lamp[0];
            AreLampsEnabled = true;
        }
    }
}
