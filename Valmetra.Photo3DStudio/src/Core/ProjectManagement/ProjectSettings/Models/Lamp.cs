/*
 * Catel savable model of one lamp, holding a channel index, a brightness and a name, each stored
 * through registered property data. A channel given as OneOf All is stored as index -1, and the
 * Channel getter turns any negative index back into All, so the two forms round-trip. ChannelIndex
 * and Brightness are serialized, while Channel and Name are excluded.
 */
using System;
using Catel.Data;
using Catel.Runtime.Serialization;
using OneOf;
using OneOf.Types;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public class Lamp : SavableModelBase<Lamp>
    {
        public Lamp()
        {
        }

        public Lamp(OneOf<int, All> channel, string name, double brightness = 0)
        {
            // Example: channel 2 stores 2, while new All() stores -1.
            ChannelIndex = channel.Match(i => i, _ => -1);
            Brightness = brightness;
            Name = name;
        }

        public int ChannelIndex
        {
            get { return GetValue<int>(ChannelIndexProperty); }
            set { SetValue(ChannelIndexProperty, value); }
        }

        public static readonly PropertyData ChannelIndexProperty = RegisterProperty(nameof(ChannelIndex), typeof(int), null);

        public double Brightness
        {
            get { return GetValue<double>(BrightnessProperty); }
            set { SetValue(BrightnessProperty, value); }
        }

        public static readonly PropertyData BrightnessProperty = RegisterProperty(nameof(Brightness), typeof(double), null);

        [ExcludeFromSerialization]
        public OneOf<int, All> Channel
        {
            get
            {
                // Every negative index, not just -1, reads back as All.
                if (ChannelIndex < 0)
                {
                    return default(All);
                }

                return ChannelIndex;
            }
        }

        [ExcludeFromSerialization]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly PropertyData NameProperty = RegisterProperty(nameof(Name), typeof(string), null);

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Channel has no stored value and is computed from ChannelIndex, so its change is
            // raised here by hand.
            if (e.PropertyName.Equals(nameof(ChannelIndex)))
            {
                RaisePropertyChanged(nameof(Channel));
            }
        }
    }
}
